/*
 * Drives MainForm through its named controls, using temporary source and destination files. Checks
 * the written dump, the status label, the progress bar and which buttons are enabled. A conversion
 * keeps buttonConvert disabled while it runs, so WaitForIdle pumps messages until the button is
 * enabled again. Message boxes are handled by CloseMessageBoxes, whose timer closes any form other
 * than the main one and records its text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Формы Mono нельзя создавать в нескольких потоках сразу.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HexStreamConverter.Tests
{
    /// <summary>
    /// Работа окна конвертера.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own shown form and
        /// temporary files.
        /// </summary>
        private readonly MainForm _form = new MainForm();
        private readonly string _sourceFile = Path.GetTempFileName();
        private readonly string _destFile = Path.GetTempFileName();

        public MainFormTests()
        {
            _form.Show();
            // After conversion these three lines are expected to become "a", "b" and "0x01,
            // 0x02,".
            File.WriteAllText(_sourceFile, "a\nb\n&h01, &h02,\n");
        }

        public void Dispose()
        {
            // The exit test disposes the form itself, so the form is only waited on and disposed
            // here while it is still alive.
            if (!_form.IsDisposed)
            {
                WaitForIdle();
                _form.Dispose();
            }
            File.Delete(_sourceFile);
            File.Delete(_destFile);
        }

        private T Find<T>(string name) where T : Control
        {
            // Looks only among the form's direct child controls, by Name.
            return (T)_form.Controls[name];
        }

        /// <summary>
        /// Крутит цикл сообщений, пока конвертирование не закончится, но не дольше минуты.
        /// </summary>
        private void WaitForIdle()
        {
            var stopwatch = Stopwatch.StartNew();
            while (!Find<Button>("buttonConvert").Enabled && stopwatch.Elapsed < TimeSpan.FromMinutes(1))
            {
                // DoEvents lets the form handle its messages while this thread waits. The
                // assertion below fails the test if the button is still disabled after a minute.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(Find<Button>("buttonConvert").Enabled);
        }

        /// <summary>
        /// Запускает конвертирование исходного файла в конечный.
        /// </summary>
        private void Convert(string sourceFile)
        {
            Find<TextBox>("textBoxSourceFile").Text = sourceFile;
            Find<TextBox>("textBoxDestFile").Text = _destFile;
            Find<Button>("buttonConvert").PerformClick();
        }

        /// <summary>
        /// Выполняет действие, закрывая из таймера все окна сообщений; возвращает их тексты.
        /// </summary>
        private List<string> CloseMessageBoxes(Action action)
        {
            var texts = new List<string>();
            // A Windows Forms timer ticks on this thread, so it fires while a modal message box
            // runs its own loop, or while DoEvents runs inside the action.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != _form);
                    if (box == null)
                        return;
                    // The shown text is read from the message box form's private field
                    // msgbox_text.
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.Close();
                };
                timer.Start();
                action();
            }
            return texts;
        }

        private void AssertFinished(string status, int progress)
        {
            Assert.Equal(status, Find<Label>("labelConvertingState").Text);
            Assert.Equal(progress, Find<ProgressBar>("progressBar").Value);
            Assert.True(Find<Button>("buttonConvert").Enabled);
            Assert.False(Find<Button>("buttonStop").Enabled);
        }

        [Fact]
        public void ConvertWritesDestination()
        {
            Convert(_sourceFile);
            WaitForIdle();

            Assert.Equal(new[] { "a", "b", "0x01, 0x02," }, File.ReadAllLines(_destFile));
            AssertFinished("Дамп сконвертирован.", 100);
        }

        [Fact]
        public void FailedConversionShowsErrorThenNextRunSucceeds()
        {
            string missingFile = _sourceFile + ".missing";
            List<string> messages = CloseMessageBoxes(() =>
            {
                Convert(missingFile);
                WaitForIdle();
                AssertFinished("Ошибка ковертирования: Дамп не сконвертирован.", 0);

                Convert(_sourceFile);
                WaitForIdle();
            });

            // Assert.Single requires exactly one box across both runs: the error for the missing
            // file, which names its path.
            Assert.Contains(missingFile, Assert.Single(messages));
            AssertFinished("Дамп сконвертирован.", 100);
        }

        [Fact]
        public void StopCancelsRunningConversion()
        {
            // 200000 lines keep the conversion running long enough for the Stop click to land
            // while it is still going.
            File.WriteAllLines(_sourceFile, Enumerable.Repeat("&h01, &h02, &h03, &h04,", 200000));
            Convert(_sourceFile);
            Find<Button>("buttonStop").PerformClick();
            // The click itself sets the cancelling status before the conversion has ended. Once it
            // ends, the label is empty and progress is 0.
            Assert.Equal("Операция отменяется...", Find<Label>("labelConvertingState").Text);

            WaitForIdle();
            AssertFinished(string.Empty, 0);
        }

        [Fact]
        public void ExitAsksDuringConversionAndClosesIdleWindow()
        {
            Convert(_sourceFile);
            List<string> questions = CloseMessageBoxes(() => Find<Button>("buttonClose").PerformClick());

            // Closing the question box leaves the window open, while a second click once idle
            // disposes it without asking.
            Assert.Equal("Конвертирование не закончено. Всё равно закончить работу?", Assert.Single(questions));
            Assert.False(_form.IsDisposed);

            WaitForIdle();
            Find<Button>("buttonClose").PerformClick();
            Assert.True(_form.IsDisposed);
        }
    }
}
