/*
 * Declares a COM interface whose vtable layout and identity are fixed by the attributes, so
 * managed code can call or implement it.
 */
using System;

using System.Web;
using System.Runtime.InteropServices;
using FlickrNet;

namespace Obvibex
{
    #region Flickr

    /// <summary>
    /// With InterfaceIsIUnknown, declaration order sets the vtable slots, so these methods must not
    /// be reordered.
    /// </summary>
    [
    ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    internal interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig returns the raw HRESULT as an int instead of throwing, so callers must check
        /// it themselves.
        /// </summary>
        [PreserveSig]
        int GetInterfaceSafetyOptions(
        [In] ref Guid riid,
        [Out] out int pdwSupportedOptions,
        [Out] out int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(
        [In] ref Guid riid,
        [In] int dwOptionSetMask,
        [In] int dwEnabledOptions);
    }

    #endregion
}
