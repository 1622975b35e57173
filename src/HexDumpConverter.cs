using System;
using System.IO;

namespace HexStreamConverter
{
    /// <summary>
    /// Конвертер потока hex в визуал-бейсик формат шестнадцатиричных изображений.
    /// </summary>
    class HexDumpConverter : IDisposable
    {
        /// <summary>
        /// Регулярное выражение для поиска значений, начинающихся с "&h" и заканчивающихся запятой.
        /// </summary>
        private const string regExpString = @"&h\d{2},"; // строка регулярного выражения для выбора &hXX,

        private StreamReader _sourceFileStreamReader;
        private StreamWriter _destFileStreamWriter;

        private bool _disposed;

        /// <summary>
        /// Конструктор конвертера.
        /// </summary>
        /// <param name="sourceFile">Имя исходного файла.</param>
        /// <param name="destFile">Имя конечного файла.</param>
        public HexDumpConverter(string sourceFile, string destFile)
        {
            // File.CreateText overwrites an existing destination, so it is emptied even if
            // conversion later fails.
            _sourceFileStreamReader = File.OpenText(sourceFile);
            try
            {
                _destFileStreamWriter = File.CreateText(destFile);
            }
            catch
            {
                // Конечный файл не создан - закрываем уже открытый исходный.
                _sourceFileStreamReader.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Конвертирование файла.
        /// </summary>
        public void Convert()
        {
            // Первые две строки не трогаем - пока сбрасываем в файл как есть.
            for (int i = 0; i < 2 && !_sourceFileStreamReader.EndOfStream; i++)
                _destFileStreamWriter.WriteLine(_sourceFileStreamReader.ReadLine());

            // Обработка оставшихся строк.
            while (!_sourceFileStreamReader.EndOfStream)
            {
                // ReadLine strips the line ending and WriteLine adds the writer's own NewLine.
                // Every output line therefore ends with Environment.NewLine, whatever the source
                // used. Replace is case-sensitive, so "&hFF, &h0A" becomes "0xFF, 0x0A" while
                // "&HFF" is left as is. Only lines after the first two are changed.
                string sourceString = _sourceFileStreamReader.ReadLine();
                // Меняем "&h" на "0x", остальное оставляем как есть.
                sourceString = sourceString.Replace("&h", "0x");
                _destFileStreamWriter.WriteLine(sourceString);
            }
        }

        #region Dispose реализация интерфейса IDisposable.

        public void Dispose()
        {
            Dispose(true);
            // The streams are already released, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Closing the writer flushes its buffer; without it the last lines of the
                    // output could be missing from the file.
                    _sourceFileStreamReader.Close();
                    _destFileStreamWriter.Close();
                    _sourceFileStreamReader.Dispose();
                    _destFileStreamWriter.Dispose();
                }
                // Здесь же можно освобождать неуправляемые ресурсы без необходимости
                // переопределения финализатора в классе-потомке.
            }
            _disposed = true;
        }

        // Финализатор.
        ~HexDumpConverter()
        {
            // Passes false so the finalizer does not touch the streams, which may already have
            // been finalized themselves.
            Dispose(false);
        }

        #endregion // Реализация интерфейса IDisposable.
    }
}
