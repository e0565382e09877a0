/*
 * Connects .NET delegates to a COM connection point for the IKobraPropertyProviderEvents
 * interface. The constructor keeps only a weak reference to the container. The first add call
 * looks up the connection point and creates the sink list. Each add registers a new sink helper
 * with Advise and stores its cookie. Each remove unadvises the first sink holding an equal
 * delegate and releases the connection point once the list empties, so a later add starts over
 * through Init.
 */
namespace KobraProviderManager
{
	using System;
	using System.Runtime.InteropServices;
	using ComTypes = System.Runtime.InteropServices.ComTypes;

/// <summary>
/// Implements the event provider for the IKobraPropertyProviderEvents source interface.</summary>
internal sealed partial class IKobraPropertyProviderEvents_EventProvider
	: IKobraPropertyProviderEvents_Event, IDisposable
{
	/// <summary>
	/// This is a short weak reference, so this provider does not keep the COM container alive, but
	/// Init needs the container to still be reachable.
	/// </summary>
	private System.WeakReference m_wkConnectionPointContainer;
	private System.Collections.ArrayList m_aEventSinkHelpers;
	private ComTypes.IConnectionPoint m_ConnectionPoint;

	private void Init()
	{
		// The event interface's GUID selects which connection point the container returns, and the
		// sink list starts out empty.
		Guid guid = typeof(IKobraPropertyProviderEvents).GUID;
		((ComTypes.IConnectionPointContainer)m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out m_ConnectionPoint);
		m_aEventSinkHelpers = new System.Collections.ArrayList();
	}

	/// <summary>
	/// Adds an OnPropertyChanged handler.</summary>
	public void add_OnPropertyChanged(IKobraPropertyProviderEvents_OnPropertyChangedEventHandler handler)
	{
		lock (this)
		{
			if (m_ConnectionPoint == null)
				Init();

			var sinkHelper = new IKobraPropertyProviderEvents_SinkHelper();
			int cookie;
			// Every handler gets its own Advise connection, so adding the same delegate twice
			// gives two sinks with different cookies.
			m_ConnectionPoint.Advise(sinkHelper, out cookie);
			sinkHelper.m_dwCookie = cookie;
			sinkHelper.m_OnPropertyChangedDelegate = handler;
			m_aEventSinkHelpers.Add(sinkHelper);
		}
	}

	/// <summary>
	/// Causes an OnPropertyChangedDelegate delegate to be removed.</summary>
	public void remove_OnPropertyChanged(IKobraPropertyProviderEvents_OnPropertyChangedEventHandler handler)
	{
		int cnt, i;
		lock (this)
		{
			if (null == m_aEventSinkHelpers)
				return;

			cnt = m_aEventSinkHelpers.Count;
			for (i = 0; i < cnt; i++)
			{
				var sink = (IKobraPropertyProviderEvents_SinkHelper)m_aEventSinkHelpers[i];
				// Delegate equality compares target and method, so a newly built delegate for the
				// same method still matches, and the break removes only the first match.
				if (sink.m_OnPropertyChangedDelegate != null && sink.m_OnPropertyChangedDelegate.Equals(handler))
				{
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(sink.m_dwCookie);
					// cnt was read before RemoveAt, so with one sink cnt is 1, removal leaves 0,
					// and the connection point is released and nulled.
					if (1 == cnt)
					{
						Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Adds an OnPropertyRemoved handler.</summary>
	public void add_OnPropertyRemoved(IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler handler)
	{
		lock (this)
		{
			if (m_ConnectionPoint == null)
				Init();

			var sinkHelper = new IKobraPropertyProviderEvents_SinkHelper();
			int cookie;
			m_ConnectionPoint.Advise(sinkHelper, out cookie);
			sinkHelper.m_dwCookie = cookie;
			sinkHelper.m_OnPropertyRemovedDelegate = handler;
			m_aEventSinkHelpers.Add(sinkHelper);
		}
	}

	/// <summary>
	/// Causes an OnPropertyRemovedDelegate delegate to be removed.</summary>
	public void remove_OnPropertyRemoved(IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler handler)
	{
		// This uses the same matching and teardown as remove_OnPropertyChanged but checks only the
		// OnPropertyRemoved delegate field.
		int cnt, i;
		lock (this)
		{
			if (null == m_aEventSinkHelpers)
				return;

			cnt = m_aEventSinkHelpers.Count;
			for (i = 0; i < cnt; i++)
			{
				var sink = (IKobraPropertyProviderEvents_SinkHelper)m_aEventSinkHelpers[i];
				if (sink.m_OnPropertyRemovedDelegate != null && sink.m_OnPropertyRemovedDelegate.Equals(handler))
				{
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(sink.m_dwCookie);
					if (1 == cnt)
					{
						Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}
	}

	public IKobraPropertyProviderEvents_EventProvider(Object container)
	{
		m_wkConnectionPointContainer = new System.WeakReference( (ComTypes.IConnectionPointContainer)container, false ); 
	}

	public void Dispose()
	{
		Finalize();
		System.GC.SuppressFinalize(this);
	}
}
}
