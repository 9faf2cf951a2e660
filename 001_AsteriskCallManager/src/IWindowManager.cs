/*
 * Contract that creates windows by type and shows the program's main windows.
 */
using System.Windows;

namespace AsteriskCallManager
{
    public interface IWindowManager
    {
        T CreateWindow<T>();
        void ShowPluginManagerWindow(Window window);
        void ShowDockableToolbar();
        void ShowACMWindow();
    }
}
