/*
 * Declares .NET views of COM types so managed code can create native converter, event-publisher
 * and provider-manager objects and call them. Each extern member marked InternalCall on a
 * ComImport class has no managed body: the runtime forwards the call to the underlying COM object
 * and turns strings into BSTRs both ways. The enums supply the integer values passed across that
 * boundary. The callback and holder interfaces pair up: UpdateUserProfileSince takes a plain
 * IDispatch object, so an object implementing IUpdateUserProfileSinceCallback can be passed in.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace KobraProviderManager
{
    [Guid("83DE4E5B-97A3-4E67-B65F-D73E19466EE3")]
    public enum IPCRole
    {
        IPCRole_None = 0,
        IPCRole_Master = 1,
        IPCRole_Slave = 2,
        IPCRole_Async = 4,
        IPCRole_Slave_Async = 6
    }

    [Guid("4BD9B6BF-64A6-4548-B01F-8A7325F64F96")]
    public enum KobraThemeManagerAction
    {
        tm_cancel = 0,
        tm_validate = 1,
        tm_preview = 2
    }

    /// <summary>
    /// FDual makes the interface callable both through its vtable and through IDispatch. Methods of
    /// a ComImport interface must stay in the declared order, because that order fixes the vtable
    /// slots.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("1E6ECC64-BC39-4A58-9707-CC8E1A09ACDE")]
    public interface IKobraXmlProvider
    {
        /// <summary>
        /// Late-bound callers find these methods by DispId 301 and 302, so those numbers must not
        /// change.
        /// </summary>
        [DispId(301)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetXml([In, MarshalAs(UnmanagedType.BStr)] string bstrNodePath);

        /// <summary>
        /// The format string comes before the node path, matching the native signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(302)]
        string GetFormattedXml([In, MarshalAs(UnmanagedType.BStr)] string bstrFormat, [In, MarshalAs(UnmanagedType.BStr)] string bstrNodePath);
    }

    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("55573DE9-01E5-4449-935D-4CFCC5F213D9")]
    public interface IUpdateUserProfileSinceCallback
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnUpdateUserProfileSinceCompleted();
    }

    /// <summary>
    /// The date is passed as a BSTR, not as a DateTime, so its text format is settled by the
    /// receiving object.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    [Guid("22AEF0EB-DED4-4BA4-A1F4-22CA393630DB")]
    public interface IUserProfileHolder
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UpdateUserProfileSince([In, MarshalAs(UnmanagedType.BStr)] string bstrDate, [In, MarshalAs(UnmanagedType.IDispatch)] object pDispatchUpdateUserProfileSinceCallback);
    }

    /// <summary>
    /// FCanCreate with ClassInterfaceType.None lets managed code create the object with new and
    /// reach it only through its declared interfaces.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("45865269-2F84-4222-8C6B-EBC1780142E5")]
    [ComImport]
    public class KobraConverterClass : IKobraConverter, KobraConverter
    {
        /// <summary>
        /// With no MarshalAs, a bool in a COM method goes across as a VARIANT_BOOL.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string BoolToString([In] bool vbValue);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string LongToString([In] int nValue);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string DoubleToString([In] double fValue);
        /// <summary>
        /// DateTime crosses as an OLE DATE, a double counting days from the OLE base date, so the
        /// time precision is limited to what that double can hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string DateToString([In] DateTime dtValue);
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool StringToBool([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int StringToLong([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern double StringToDouble([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern DateTime StringToDate([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
    }

    /// <summary>
    /// The attribute string lists the source interfaces separated by nulls and ends with a double
    /// null; here it names only IKobraPropertyProviderEvents.
    /// </summary>
    [Guid("6F343545-F821-4DBE-A37F-78CE01298E5C")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("KobraProviderManager.IKobraPropertyProviderEvents\0\0")]
    [ComImport]
    public class KobraProviderEventPublisherClass : IKobraPropertyProviderEvents, KobraProviderEventPublisher, IKobraPropertyProviderEvents_Event
    {
        /// <summary>
        /// No DispIds are given here, so dispatch goes by the source interface definition.
        /// The methods are explicit so the events of the same names can sit beside them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IKobraPropertyProviderEvents.OnPropertyChanged([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName, [In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyValue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IKobraPropertyProviderEvents.OnPropertyRemoved([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);

        /// <summary>
        /// Adding a handler to this event is how managed code receives the property-change
        /// notifications the object raises.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event IKobraPropertyProviderEvents_OnPropertyChangedEventHandler OnPropertyChanged;
        /// <summary>
        /// Removal events carry only the property name, with no value.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event IKobraPropertyProviderEvents_OnPropertyRemovedEventHandler OnPropertyRemoved;
    }

    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("5BDA77D3-82FA-47A4-8415-9A0DCDE1BEA5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class KobraProviderManagerClass : IKobraProviderManager, KobraProviderManager
    {
        /// <summary>
        /// This returns a late-bound IDispatch object, while FindPropertyProvider below returns the
        /// typed interface for the same name argument.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object FindProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IKobraPropertyProvider FindPropertyProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName);

        /// <summary>
        /// The DispIds skip 3 and 10. Gaps are allowed because dispatch goes by id, not by
        /// position.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(4)]
        public virtual extern string ListProviders();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void HostProviders([In, MarshalAs(UnmanagedType.BStr)] string bstrXmlProviderManager);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void HostProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrXmlProvider);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void RevokeProvider([In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void Initialise([In, MarshalAs(UnmanagedType.BStr)] string bstrXml);

        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Terminate();

        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Flush([In, MarshalAs(UnmanagedType.BStr)] string bstrParameters);

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Load([In, MarshalAs(UnmanagedType.BStr)] string bstrParameters);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ForbidInitTerm([In, MarshalAs(UnmanagedType.BStr)] string bstrPassword);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void AllowInitTerm([In, MarshalAs(UnmanagedType.BStr)] string bstrPassword);

        /// <summary>
        /// MarshalAs Struct means the result comes back as a VARIANT, so the managed object can
        /// hold whatever type the native side stores in it.
        /// </summary>
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object EnumProviders();

        /// <summary>
        /// FHidden keeps this member out of type-library browsers, but it can still be called. The
        /// window handle is declared as an int.
        /// </summary>
        [DispId(16)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetRemoteSyncWindowHWND([In, ComAliasName("KobraProviderManager.LONG_PTR")] int hwnd);

        /// <summary>
        /// The enum crosses as its integer value, for example 6 for IPCRole_Slave_Async.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void SetIPCRole([In] IPCRole enumIPCRole, [In, MarshalAs(UnmanagedType.BStr)] string bstrROTName);

        /// <summary>
        /// A property cannot carry MethodImpl itself, so the attribute goes on the get accessor.
        /// This is the accessor the runtime forwards.
        /// </summary>
        public virtual extern bool IsInitialised
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
