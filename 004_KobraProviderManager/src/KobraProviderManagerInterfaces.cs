// The interfaces and delegates of the native Kobra provider manager's type library, in the shape
// tlbimp gives them, with only the members the classes and their callers use.
// Only the IID of IKobraPropertyProviderEvents is in this code base (the event provider asks for it).
// The server's other interface IDs, the DispIds of IKobraPropertyProvider and of the event
// interface, and the place of IsInitialised in IKobraProviderManager are not: the GUIDs given
// below for IKobraConverter, IKobraProviderManager and IKobraPropertyProvider are placeholders,
// and must be replaced with the type library's before these classes are used against the server.
using System;
using System.Runtime.InteropServices;

namespace KobraProviderManager
{
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("064E32DD-2EBA-46E0-BF0E-C166EE1309EB")]
    public interface IKobraConverter
    {
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string BoolToString([In] bool vbValue);
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LongToString([In] int nValue);
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string DoubleToString([In] double fValue);
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string DateToString([In] DateTime dtValue);
        [DispId(6)]
        bool StringToBool([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(7)]
        int StringToLong([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(8)]
        double StringToDouble([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(9)]
        DateTime StringToDate([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
    }

    [ComImport]
    [Guid("064E32DD-2EBA-46E0-BF0E-C166EE1309EB")]
    [CoClass(typeof(KobraConverterClass))]
    public interface KobraConverter : IKobraConverter
    {
    }

    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("E067C30D-4542-4AA0-AF0A-89913ED3FB58")]
    public interface IKobraPropertyProvider
    {
        /// <summary>
        /// Throws when the key is not there.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrKey);

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPropertyValueEx([In] bool vbExpand, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
    }

    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("E0C127C3-0754-4E39-A067-9EECAD711157")]
    public interface IKobraProviderManager
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object FindProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName);
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IKobraPropertyProvider FindPropertyProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName);
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ListProviders();
        [DispId(5)]
        void HostProviders([In, MarshalAs(UnmanagedType.BStr)] string bstrXmlProviderManager);
        [DispId(6)]
        void HostProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrXmlProvider);
        [DispId(7)]
        void RevokeProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName);
        [DispId(8)]
        void Initialise([In, MarshalAs(UnmanagedType.BStr)] string bstrXml);
        [DispId(9)]
        void Terminate();
        [DispId(11)]
        void Flush([In, MarshalAs(UnmanagedType.BStr)] string bstrParameters);
        [DispId(12)]
        void Load([In, MarshalAs(UnmanagedType.BStr)] string bstrParameters);
        [DispId(13)]
        void ForbidInitTerm([In, MarshalAs(UnmanagedType.BStr)] string bstrPassword);
        [DispId(14)]
        void AllowInitTerm([In, MarshalAs(UnmanagedType.BStr)] string bstrPassword);
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object EnumProviders();
        [DispId(16)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        void SetRemoteSyncWindowHWND([In, ComAliasName("KobraProviderManager.LONG_PTR")] int hwnd);
        [DispId(17)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        void SetIPCRole([In] IPCRole enumIPCRole, [In, MarshalAs(UnmanagedType.BStr)] string bstrROTName);

        bool IsInitialised { get; }
    }

    [ComImport]
    [Guid("E0C127C3-0754-4E39-A067-9EECAD711157")]
    [CoClass(typeof(KobraProviderManagerClass))]
    public interface KobraProviderManager : IKobraProviderManager
    {
    }

    /// <summary>
    /// The source interface the publisher fires through its connection point.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("6E545D57-9E2B-4887-9DEF-1C60734D350D")]
    public interface IKobraPropertyProviderEvents
    {
        void OnPropertyChanged([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName, [In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyValue);
        void OnPropertyRemoved([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);
    }

    [ComVisible(false)]
    public delegate void IKobraPropertyProviderEvents_OnPropertyChangedEventHandler(string bstrPropertyName, string bstrPropertyValue);

    [ComVisible(false)]
    public delegate void IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler(string bstrPropertyName);

    /// <summary>
    /// Subscribing through this interface on a publisher makes the runtime create an
    /// IKobraPropertyProviderEvents_EventProvider, which advises a sink for each handler.
    /// </summary>
    [ComEventInterface(typeof(IKobraPropertyProviderEvents), typeof(IKobraPropertyProviderEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IKobraPropertyProviderEvents_Event
    {
        event IKobraPropertyProviderEvents_OnPropertyChangedEventHandler OnPropertyChanged;
        event IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler OnPropertyRemoved;
    }

    [ComImport]
    [Guid("6E545D57-9E2B-4887-9DEF-1C60734D350D")]
    [CoClass(typeof(KobraProviderEventPublisherClass))]
    public interface KobraProviderEventPublisher : IKobraPropertyProviderEvents, IKobraPropertyProviderEvents_Event
    {
    }

    /// <summary>
    /// The sink advised on the connection point for one handler: the server calls it, and it hands
    /// the call to the delegate it holds.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IKobraPropertyProviderEvents_SinkHelper : IKobraPropertyProviderEvents
    {
        public IKobraPropertyProviderEvents_OnPropertyChangedEventHandler m_OnPropertyChangedDelegate;
        public IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler m_OnPropertyRemovedDelegate;
        public int m_dwCookie;

        internal IKobraPropertyProviderEvents_SinkHelper()
        {
        }

        public void OnPropertyChanged(string bstrPropertyName, string bstrPropertyValue)
        {
            if (m_OnPropertyChangedDelegate != null)
                m_OnPropertyChangedDelegate(bstrPropertyName, bstrPropertyValue);
        }

        public void OnPropertyRemoved(string bstrPropertyName)
        {
            if (m_OnPropertyRemovedDelegate != null)
                m_OnPropertyRemovedDelegate(bstrPropertyName);
        }
    }
}
