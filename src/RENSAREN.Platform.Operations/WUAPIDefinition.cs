/*
 * Declares the COM interop surface of the Windows Update Agent API for .NET callers. An
 * UpdateSession creates a searcher, a downloader and an installer. A search yields an update
 * collection, which is assigned to the downloader's or installer's Updates before Download or
 * Install runs. Install returns a result holding a code and a reboot flag. Most interfaces are
 * IDispatch-based, so each member is reached by its DispId and not by its declaration order.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib;

/// <summary>
/// TypeIdentifier marks this as an equivalence type keyed by the scope GUID and the name, so it
/// matches the same type embedded in other assemblies.
/// </summary>
[TypeIdentifier("b596cc9f-56e5-419e-a622-e01bb457431e", "WUApiLib.OperationResultCode")]
public enum OperationResultCode
{
    /// <summary>
    /// Values are implicitly 0 to 5 in declaration order and must match the integers the COM side
    /// returns, so members cannot be reordered or inserted.
    /// </summary>
    orcNotStarted,
    orcInProgress,
    orcSucceeded,
    orcSucceededWithErrors,
    orcFailed,
    orcAborted,
}


[ComImport]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("A43C56D6-7451-48D4-AF96-B6CD2D0D9B7A")]
public interface IInstallationResult
{
    /// <summary>
    /// VariantBool marshals the COM VARIANT_BOOL, where true is -1, to a .NET bool.
    /// </summary>
    [DispId(1610743810)]
    bool RebootRequired { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1610743810)] get; }

    /// <summary>
    /// Read after Install to judge the outcome. orcSucceededWithErrors is a value separate from
    /// orcSucceeded, so a test for success alone misses it.
    /// </summary>
    [DispId(1610743811)]
    OperationResultCode ResultCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1610743811)] get; }
}

[ComImport]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
public interface ISearchResult
{

    /// <summary>
    /// The updates found by Search. The same collection can be handed on to a downloader or an
    /// installer.
    /// </summary>
    [DispId(1610743811)]
    UpdateCollection Updates
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743811)]
        get;
    }
}

[ComImport]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[DefaultMember("Title")]
[Guid("6A92B07A-D821-4682-B423-5C805022CC4D")]
public interface IUpdate
{
    /// <summary>
    /// DispId 0 is the default member, and DefaultMember("Title") mirrors it for late-bound
    /// callers.
    /// </summary>
    [DispId(0)]
    string Title
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(0)]
        get;
    }

    /// <summary>IUpdate::EulaAccepted property</summary>
    /// <value>VARIANT_BOOL EulaAccepted</value>
    [DispId(1610743817)]
    bool EulaAccepted
    {
        [return: MarshalAs(UnmanagedType.VariantBool)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743817)]
        get;
    }



    /// <summary>IUpdate::IsDownloaded property</summary>
    /// <value>VARIANT_BOOL IsDownloaded</value>
    [DispId(1610743824)]
    bool IsDownloaded
    {
        [return: MarshalAs(UnmanagedType.VariantBool)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743824)]
        get;
    }


    /// <summary>IUpdate::AcceptEula VTable Entry</summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743847)]
    void AcceptEula();
}

[ComImport]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("7B929C68-CCDC-4226-96B1-8724600B54C2")]
public interface IUpdateInstaller
{
    /// <summary>
    /// Install takes no arguments, so the updates it acts on come from this property, which must be
    /// set first. The setter passes an interface pointer in one direction only.
    /// </summary>
    [DispId(1610743813)]
    IUpdateCollection Updates
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743813)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743813)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Interface)]
        set;
    }

    /// <summary>
    /// Synchronous call that returns a result object, from which the result code and the reboot
    /// flag are read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743818)]
    IInstallationResult Install();


    /// <summary>
    /// True while the installer is busy with another operation.
    /// </summary>
    [DispId(1610743820)]
    bool IsBusy
    {
        [return: MarshalAs(UnmanagedType.VariantBool)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743820)]
        get;
    }

}

[ComImport]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
public interface IUpdateSearcher
{
    /// <summary>
    /// criteria is passed as a BSTR query evaluated by the update service, e.g. IsInstalled=0. The
    /// call returns once the search finishes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743820)]
    ISearchResult Search([In] [MarshalAs(UnmanagedType.BStr)] string criteria);


    /// <summary>
    /// Chooses whether Search contacts the online update service, so it has to be set before Search
    /// is called.
    /// </summary>
    [DispId(1610743821)]
    bool Online
    {
        [return: MarshalAs(UnmanagedType.VariantBool)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743821)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743821)]
        [param: In]
        [param: MarshalAs(UnmanagedType.VariantBool)]
        set;
    }

}

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("07F7438C-7709-4CA5-B518-91279288134E")]
public interface IUpdateCollection
{
    /// <summary>
    /// Indexed through DispId 0, the default member, with indexes from 0 to Count - 1.
    /// </summary>
    [DispId(0)]
    IUpdate this[int index]
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(0)]
        get;
    }

    [DispId(1610743809)]
    int Count
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743809)]
        get;
    }

    /// <summary>
    /// Appends an update, which is how a collection is built to hand to a downloader or an
    /// installer.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743811)]
    int Add([In] [MarshalAs(UnmanagedType.Interface)] IUpdate value);
}

/// <summary>
/// CoClass lets C# code write new UpdateCollection(), which activates UpdateCollectionClass through
/// COM and returns it as this interface.
/// </summary>
[ComImport]
[Guid("07F7438C-7709-4CA5-B518-91279288134E")]
[CoClass(typeof(UpdateCollectionClass))]
public interface UpdateCollection : IUpdateCollection
{
}

/// <summary>
/// Empty ComImport class whose GUID is the CLSID used for COM activation; all members are reached
/// through the interface.
/// </summary>
[ComImport]
[Guid("13639463-00DB-4646-803D-528026140D88")]
public class UpdateCollectionClass
{
}

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("DAA4FDD0-4727-4DBE-A1E7-745DCA317144")]
public interface IDownloadResult
{
}

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("68F1C6F9-7ECC-4666-A464-247FE12496C3")]
public interface IUpdateDownloader
{
    /// <summary>
    /// Download takes no arguments, so it acts on the collection assigned here beforehand, in the
    /// same way as the installer.
    /// </summary>
    [DispId(1610743812)]
    IUpdateCollection Updates
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743812)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743812)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Interface)]
        set;
    }

    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743814)]
    IDownloadResult Download();
}

/// <summary>
/// Entry point of the API: each Create method returns a new helper object bound to this session.
/// </summary>
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
public interface IUpdateSession
{
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743812)]
    IUpdateSearcher CreateUpdateSearcher();

    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743813)]
    IUpdateDownloader CreateUpdateDownloader();

    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(1610743814)]
    IUpdateInstaller CreateUpdateInstaller();
}

/// <summary>
/// Shares its GUID with IUpdateSession, so new UpdateSession() activates UpdateSessionClass and
/// yields this interface.
/// </summary>
[ComImport]
[Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
[CoClass(typeof(UpdateSessionClass))]
public interface UpdateSession : IUpdateSession
{
}

/// <summary>
/// Its GUID is the CLSID that COM uses to create the session object.
/// </summary>
[ComImport]
[Guid("4CB43D7F-7EEE-4906-8698-60DA1C38F2FE")]
public class UpdateSessionClass
{
}
