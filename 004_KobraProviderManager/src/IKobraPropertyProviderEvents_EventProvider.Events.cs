namespace KobraProviderManager
{
	using System.Runtime.InteropServices;

// The other half of the event provider: the events of IKobraPropertyProviderEvents_Event, and the
// teardown that Dispose calls.
internal sealed partial class IKobraPropertyProviderEvents_EventProvider
{
	event IKobraPropertyProviderEvents_OnPropertyChangedEventHandler IKobraPropertyProviderEvents_Event.OnPropertyChanged
	{
		add { add_OnPropertyChanged(value); }
		remove { remove_OnPropertyChanged(value); }
	}

	event IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler IKobraPropertyProviderEvents_Event.OnPropertyRemoved
	{
		add { add_OnPropertyRemoved(value); }
		remove { remove_OnPropertyRemoved(value); }
	}

	/// <summary>
	/// Unadvises every sink and releases the connection point; nothing to do when no handler is
	/// attached.</summary>
#pragma warning disable 465
	public void Finalize()
#pragma warning restore 465
	{
		lock (this)
		{
			if (m_ConnectionPoint == null)
				return;

			foreach (IKobraPropertyProviderEvents_SinkHelper sink in m_aEventSinkHelpers)
				m_ConnectionPoint.Unadvise(sink.m_dwCookie);
			Marshal.ReleaseComObject(m_ConnectionPoint);
			m_ConnectionPoint = null;
			m_aEventSinkHelpers = null;
		}
	}
}
}
