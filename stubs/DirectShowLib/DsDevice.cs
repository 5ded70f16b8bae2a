// Small stand-in for the DirectShowLib library: only the declarations VideoViewer uses.
// DsDevice lists the DirectShow devices of a filter category through the real system device
// enumerator (COM, Windows) and reads each device's "FriendlyName".

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    /// <summary>
    /// Filter categories.
    /// </summary>
    public static class FilterCategory
    {
        public static readonly Guid AudioRendererCategory = new Guid("E0F158E1-CB04-11D0-BD4E-00A0C911CE86");
    }

    /// <summary>
    /// A device of a filter category: its moniker and friendly name.
    /// </summary>
    public class DsDevice
    {
        public IMoniker Mon { get; private set; }
        public string Name { get; private set; }

        private DsDevice(IMoniker mon)
        {
            Mon = mon;
            Name = getFriendlyName(mon);
        }

        /// <summary>
        /// All devices of the category (empty if there are none).
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            List<DsDevice> devices = new List<DsDevice>();

            ICreateDevEnum devEnum = (ICreateDevEnum)new CreateDevEnum();
            IEnumMoniker enumMon;
            if (devEnum.CreateClassEnumerator(ref filterCategory, out enumMon, 0) == 0)
            {
                IMoniker[] mon = new IMoniker[1];
                while (enumMon.Next(1, mon, IntPtr.Zero) == 0)
                {
                    devices.Add(new DsDevice(mon[0]));
                }
                Marshal.ReleaseComObject(enumMon);
            }
            Marshal.ReleaseComObject(devEnum);

            return devices.ToArray();
        }

        private static string getFriendlyName(IMoniker mon)
        {
            object bagObj;
            Guid iid = typeof(IPropertyBag).GUID;
            mon.BindToStorage(null, null, ref iid, out bagObj);
            IPropertyBag bag = (IPropertyBag)bagObj;

            object val;
            int hr = bag.Read("FriendlyName", out val, IntPtr.Zero);
            Marshal.ReleaseComObject(bag);

            return (hr == 0) ? val as string : null;
        }
    }

    /// <summary>
    /// System device enumerator (CLSID_SystemDeviceEnum).
    /// </summary>
    [ComImport, Guid("62BE5D10-60EB-11D0-BD3B-00A0C911CE86")]
    internal class CreateDevEnum
    {
    }

    [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator([In] ref Guid pType, [Out] out IEnumMoniker ppEnumMoniker, [In] int dwFlags);
    }

    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyBag
    {
        [PreserveSig]
        int Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [Out, MarshalAs(UnmanagedType.Struct)] out object pVar, [In] IntPtr pErrorLog);
    }
}
