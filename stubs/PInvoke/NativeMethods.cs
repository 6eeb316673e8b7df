// Заглушка: uxtheme.dll (SetWindowTheme) из Windows, которой нет под Mono на Linux.
// DllImport её бросал бы исключение, когда TTreeViewEx и TListViewEx получают handle;
// тема Explorer здесь не нужна, поэтому вызов ничего не делает и возвращает S_OK.
using System;

namespace PInvoke
{
    public static class NativeMethods
    {
        /// <summary>
        /// Тема окна (uxtheme.dll): здесь ничего не делает
        /// </summary>
        public static int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList)
        {
            return 0;
        }
    }
}
