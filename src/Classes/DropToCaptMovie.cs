using System;
using System.Runtime.InteropServices;

namespace MelleVio.Classes
{
    /// <summary>
    /// ビデオエディタ用ウィンドウ操作
    /// </summary>
    public static class DropToCaptMovie
    {
        /// <summary>
        /// ドロップ中（ファイル:DROPFILES）
        /// </summary>
        private const uint WM_DROPFILES = 0x233;
        
        /// <summary>
        /// ドロップ構造体
        /// </summary>
        /// <remarks>
        /// DROPFILES・・・http://msdn.microsoft.com/en-us/library/bb775721(VS.85).aspx
        /// POINT・・・http://msdn.microsoft.com/ja-jp/library/windows/desktop/dd162805.aspx
        /// BOOL・・・http://msdn.microsoft.com/en-us/library/windows/desktop/aa383751.aspx
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]  //※LayoutKind.Sequential・・・クラス/構造体のメンバを宣言順位で保持する
        struct DropFiles
        {
            /// <summary>
            /// This is the byte offset from the start of the structure to the file list, not an
            /// address.
            /// </summary>
            public UInt32 pFiles;   //LONG型  文字列へのポインタ
            public int x;           //LONG型  マウスカーソルのx、yの座標
            public int y;

            //BOOLの場合、マーシャリングしなければならない。
            //C#のbool型は、Win32のBOOL型とサイズが同じではないので、マーシャリングを使用してbool型をint型である必要がある
            //Marshal.PtrToStructure()によって明示的にアンマネージ型から変換する、
            //また="UnmanagedType.Bool"で暗黙的に行う
            [MarshalAs(UnmanagedType.Bool)]
            public bool fNC;        //マウスカーソルがスクリーンまたはクライアント領域上にある場合は、TRUE。それ以外の場合は、FALSE
            [MarshalAs(UnmanagedType.Bool)]
            public bool fWide;      //ファイル名がASCII文字（値がFALSE）またはUnicode文字列（TRUE）の場合
        };
        /// <summary>
        /// 指定した条件を満たすウィンドウを検索
        /// </summary>
        /// <param name="lpClassName">クラス名</param>
        /// <param name="lpWindowName">ウィンドウ名</param>
        /// <returns>nullなら見つからなった</returns>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 関数原型
        /// </summary>
        [DllImport("user32")]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern bool PostMessage(
                     IntPtr hWnd,       // ウィンドウのハンドル
                     uint msg,          // メッセージ
                     IntPtr wParam,     // 最初のメッセージパラメータ
                     IntPtr lParam      // ２番目のメッセージパラメータ
                     );

        /// <summary>
        /// ドロップ動作
        /// </summary>
        public static void DropFile(IntPtr hWnd, string file)
        {
            // The list is UTF-16 names, each ending in a null, with an extra null at the end. For
            // example, "a.mp4" gives 5 characters plus 2 nulls, which is 14 bytes.
            byte[] s = System.Text.Encoding.Unicode.GetBytes(file + "\0\0");

            //文字列をアサインするように
            int dfSize = Marshal.SizeOf(typeof(DropFiles));

            // One block holds the header followed directly by the names. dfSize is 20 bytes: three
            // 4-byte fields plus two BOOLs marshalled as 4 bytes each.
            IntPtr hPtr = Marshal.AllocHGlobal(dfSize + s.Length);


            DropFiles df = new DropFiles();
            df.pFiles = (UInt32)dfSize;
            // With fNC false, the drop point 100,100 is in client coordinates.
            df.x = 100;
            df.y = 100;
            df.fNC = false;
            // This must be true because the names were encoded as UTF-16.
            df.fWide = true;

            Marshal.StructureToPtr(df, hPtr, true);
            Marshal.Copy(s, 0, new IntPtr(hPtr.ToInt64() + df.pFiles), s.Length);

            // PostMessage returns without waiting, so the block has to stay allocated after this
            // method returns.
            DropToCaptMovie.PostMessage(hWnd, DropToCaptMovie.WM_DROPFILES, hPtr, IntPtr.Zero);
        }
    }
}
