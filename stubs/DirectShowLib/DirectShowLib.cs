// Small stand-in for the DirectShowLib library: only the declarations VideoViewer uses.
// These are COM interop declarations (facts from the Windows SDK headers strmif.h and control.h);
// on Windows they drive the real DirectShow COM objects (filter graph, video window).
// Unused vtable slots are held by one placeholder method each (_VtblGap<slot>_1), so the
// declared methods land in their SDK slots.

using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    /// <summary>
    /// Filter Graph Manager (CLSID_FilterGraph).
    /// </summary>
    [ComImport, Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770")]
    public class FilterGraph
    {
    }

    /// <summary>
    /// IBaseFilter; VideoViewer only passes it on to AddFilter.
    /// </summary>
    [ComImport, Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
    }

    /// <summary>
    /// IGraphBuilder (IFilterGraph methods first).
    /// </summary>
    [ComImport, Guid("56A868A9-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        // slot 1
        [PreserveSig]
        int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);

        // slots 2-10: RemoveFilter, EnumFilters, FindFilterByName, ConnectDirect, Reconnect, Disconnect,
        // SetDefaultSyncSource, Connect, Render
        [PreserveSig] int _VtblGap2_1();
        [PreserveSig] int _VtblGap3_1();
        [PreserveSig] int _VtblGap4_1();
        [PreserveSig] int _VtblGap5_1();
        [PreserveSig] int _VtblGap6_1();
        [PreserveSig] int _VtblGap7_1();
        [PreserveSig] int _VtblGap8_1();
        [PreserveSig] int _VtblGap9_1();
        [PreserveSig] int _VtblGap10_1();

        // slot 11
        [PreserveSig]
        int RenderFile([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFile, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrPlayList);
    }

    /// <summary>
    /// IMediaControl (dual): Run, Pause.
    /// </summary>
    [ComImport, Guid("56A868B1-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaControl
    {
        [PreserveSig]
        int Run();

        [PreserveSig]
        int Pause();
    }

    /// <summary>
    /// IMediaPosition (dual): duration and current position in seconds.
    /// </summary>
    [ComImport, Guid("56A868B2-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaPosition
    {
        [PreserveSig]
        int get_Duration([Out] out double pLength);

        [PreserveSig]
        int put_CurrentPosition([In] double llTime);

        [PreserveSig]
        int get_CurrentPosition([Out] out double pllTime);
    }

    /// <summary>
    /// Window styles for IVideoWindow.put_WindowStyle.
    /// </summary>
    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    /// <summary>
    /// IVideoWindow (dual): style, owner window and position of the video window.
    /// </summary>
    [ComImport, Guid("56A868B4-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVideoWindow
    {
        // slots 1-2: put_Caption, get_Caption
        [PreserveSig] int _VtblGap1_1();
        [PreserveSig] int _VtblGap2_1();

        // slot 3
        [PreserveSig]
        int put_WindowStyle([In] WindowStyle windowStyle);

        // slots 4-22: get_WindowStyle ... get_Height
        [PreserveSig] int _VtblGap4_1();
        [PreserveSig] int _VtblGap5_1();
        [PreserveSig] int _VtblGap6_1();
        [PreserveSig] int _VtblGap7_1();
        [PreserveSig] int _VtblGap8_1();
        [PreserveSig] int _VtblGap9_1();
        [PreserveSig] int _VtblGap10_1();
        [PreserveSig] int _VtblGap11_1();
        [PreserveSig] int _VtblGap12_1();
        [PreserveSig] int _VtblGap13_1();
        [PreserveSig] int _VtblGap14_1();
        [PreserveSig] int _VtblGap15_1();
        [PreserveSig] int _VtblGap16_1();
        [PreserveSig] int _VtblGap17_1();
        [PreserveSig] int _VtblGap18_1();
        [PreserveSig] int _VtblGap19_1();
        [PreserveSig] int _VtblGap20_1();
        [PreserveSig] int _VtblGap21_1();
        [PreserveSig] int _VtblGap22_1();

        // slot 23
        [PreserveSig]
        int put_Owner([In] IntPtr hwnd);

        // slots 24-32: get_Owner ... NotifyOwnerMessage
        [PreserveSig] int _VtblGap24_1();
        [PreserveSig] int _VtblGap25_1();
        [PreserveSig] int _VtblGap26_1();
        [PreserveSig] int _VtblGap27_1();
        [PreserveSig] int _VtblGap28_1();
        [PreserveSig] int _VtblGap29_1();
        [PreserveSig] int _VtblGap30_1();
        [PreserveSig] int _VtblGap31_1();
        [PreserveSig] int _VtblGap32_1();

        // slot 33
        [PreserveSig]
        int SetWindowPosition([In] int left, [In] int top, [In] int width, [In] int height);
    }
}
