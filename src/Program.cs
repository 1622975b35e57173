using System;
using System.Windows.Forms;

namespace HexStreamConverter
{
    /// <summary>
    /// Точка входа программы.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Запуск главной формы конвертера.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
