namespace ConfigureMosaicVM
{
    using System;
    using System.Runtime.InteropServices;


    /// <summary>
    /// One grid on the desktop, as it crosses into the native desktop-layout library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PD_SimpleDesktopDisplayDef
    {
        public int _ID;
        public int _PosX;
        public int _PosY;
        public int _Width;
        public int _Height;
        public int _bPrimary;
    }


    /// <summary>
    /// A list of elements that the native library allocates and frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PD_SimpleDataList
    {
        public enum ElementTyp
        {
            SimpleDesktopDisplayDef = 12
        }

        public IntPtr _ListPtr;
        public UInt64 _ListSz;
        public int _ElementTyp;
    }
}
