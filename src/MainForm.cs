/*
 * Windows Forms front end that lets the user pick a source and a destination file, then runs
 * HexDumpConverter on a BackgroundWorker so the window stays responsive. The Convert button
 * switches the form into the Converting state and starts the worker. DoWork opens both files,
 * converts them and stores any exception in _convertingException instead of letting it escape.
 * RunWorkerCompleted returns the form to Idle, then reports success, error or cancellation through
 * the progress bar, the status label and a message box. The write-only Converting property is the
 * one place that enables and disables controls for each state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HexStreamConverter
{
    /// <summary>
    /// Форма конвертера.
    /// </summary>
    public class MainForm : Form
    {
        // Постоянные строки интерфейса.

        private const string formName = "Конвертер Hex-файлов";
        /// <summary>
        /// Shown in the status label while the worker runs, and set through the Converting
        /// property.
        /// </summary>
        private const string statusTextConvertingInProgress = "Конвертирование...";
        /// <summary>
        /// Shown only after Stop is pressed, until the completion handler clears or replaces it.
        /// </summary>
        private const string statusTextCancelling = "Операция отменяется...";
        private const string statusTextConvertingOk = "Дамп сконвертирован.";
        private const string statusTextConvertingError = "Ошибка ковертирования: Дамп не сконвертирован.";
        /// <summary>
        /// Asked on closing only while the worker is busy; answering OK lets the form close anyway.
        /// </summary>
        private const string textClosingQuestion = "Конвертирование не закончено. Всё равно закончить работу?";

        /// <summary>
        /// Во время конвертирования может возникнуть исключение. Сохраняем его, чтобы сообщить о нем в обработчике завершения выполнения фонового потока.
        /// </summary>
        private Exception _convertingException;

        /// <summary>
        /// Начальный каталог выбора файлов.
        /// </summary>
        private const string initialDirectory = @"d:\Temp\";
        /// <summary>
        /// Joined to initialDirectory by plain concatenation, so the directory constant must keep
        /// its trailing backslash; together they give d:\Temp\source.bas.
        /// </summary>
        private const string initialSourceFileName = "source.bas";
        private const string initialTargetFileName = "dest.bas";

        // Элементы управления формы.

        private IContainer components;
        private Label labelSourceKatoFile;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private TextBox textBoxSourceFile;
        private Button buttonOpenKatoFile;
        private Label labelTargetKatoFile;
        private TextBox textBoxDestFile;
        private Button buttonSaveKatoFile;
        private ProgressBar progressBar;
        private Button buttonConvert;
        private Button buttonStop;
        /// <summary>
        /// Runs convertingThread_DoWork off the UI thread. InitializeComponent sets
        /// WorkerSupportsCancellation, which CancelAsync requires.
        /// </summary>
        private BackgroundWorker convertingThread;
        private Label labelConvertingState;
        private Button buttonClose;
        
        /// <summary>
        /// Состояние конвертера для конечного автомата управления элементами окна.
        /// </summary>
        private enum State
        {
            Converting, // Идет конвертирование.
            Idle, // В ожидании.
        };

        public MainForm()
        {
            // Инициализация графического интерфейса.
            InitializeComponent();

            // Устанавливаем строку заголовка окна.
            Text = formName;

            // Указываем начальные значения имен файлов.
            openFileDialog.FileName = initialDirectory + initialSourceFileName;
            // The text boxes are read-only, so the paths shown here change only through the file
            // dialogs.
            textBoxSourceFile.Text = openFileDialog.FileName;
            saveFileDialog.FileName = initialDirectory + initialTargetFileName;
            textBoxDestFile.Text = saveFileDialog.FileName;
        }

        #region Обработчики событий формы.


        /// <summary>
        /// Обработчик нажатия кнопки выбора исходного файла.
        /// </summary>
        private void buttonOpenFile_Click(object sender, EventArgs e)
        {
            // Seeding the dialog with the current path makes it open at the current choice; the
            // text box is updated only when the user confirms with OK.
            openFileDialog.FileName = textBoxSourceFile.Text;
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                textBoxSourceFile.Text = openFileDialog.FileName;
        }

        /// <summary>
        /// Обработчик нажатия кнопки выбора конечного файла.
        /// </summary>
        private void buttonSaveFile_Click(object sender, EventArgs e)
        {
            saveFileDialog.FileName = textBoxDestFile.Text;
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                textBoxDestFile.Text = saveFileDialog.FileName;
        }

        /// <summary>
        /// Обработчик нажатия кнопки запуска конвертации.
        /// </summary>
        private void buttonConvert_Click(object sender, EventArgs e)
        {
            // The state is switched before the worker starts, so the Convert button is already
            // disabled; a second RunWorkerAsync while the worker is busy would throw.
            Converting = State.Converting;
            convertingThread.RunWorkerAsync();
        }

        /// <summary>
        /// Обработчик нажатия кнопки останова конвертации.
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            // CancelAsync only raises CancellationPending, and the worker sees it only at its next
            // check, so this text can stay visible for the whole conversion.
            labelConvertingState.Text = statusTextCancelling;
            convertingThread.CancelAsync();
        }

        /// <summary>
        /// Обработчик события закрытия формы программы.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Закрытие формы во время выполнения фоновой задачи.
            if (convertingThread.IsBusy && (MessageBox.Show(textClosingQuestion,
                formName,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) == DialogResult.Cancel))
            {
                // Cancelling the event keeps the form open and the worker running.
                e.Cancel = true; // Отменяем закрытие формы.
            }
        }

        /// <summary>
        /// Обработчик события нажатия кнопки "Выход".
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Обработчик события запуска фонового потока.
        /// </summary>
        private void convertingThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // The using block closes both files before the second cancellation check, even
                // when Convert throws.
                using (var hexDumpConverter = new HexDumpConverter(textBoxSourceFile.Text, textBoxDestFile.Text))
                {
                    // Cancellation is observed only here and again after the using block. Convert
                    // itself does not check it, so a Stop pressed during conversion still lets the
                    // whole file be written, and the run is then reported as cancelled.
                    if (convertingThread.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    hexDumpConverter.Convert();
                }
                if (convertingThread.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Because the exception is caught here, RunWorkerCompleted sees Cancelled as false
                // and a null e.Error. The stored exception is how the failure reaches the UI
                // thread.
                _convertingException = ex;
            }
        }

        /// <summary>
        /// Обработчик события завершения выполнения фонового потока.
        /// </summary>
        private void convertingThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Switching to Idle must come first: it blanks the status label, so any message set
            // before it would be erased.
            Converting = State.Idle;
            if (!e.Cancelled)
            {
                if (_convertingException != null)
                {
                    progressBar.Value = progressBar.Minimum;
                    labelConvertingState.Text = statusTextConvertingError;
                    MessageBox.Show(_convertingException.Message, formName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Cleared so that a later successful run is not reported as failed.
                    _convertingException = null;
                }
                else
                {
                    // With Blocks style restored, a full bar marks success; the minimum value
                    // marks an error or a cancellation.
                    progressBar.Value = progressBar.Maximum;
                    labelConvertingState.Text = statusTextConvertingOk;
                }
            }
            else
            {
                progressBar.Value = progressBar.Minimum;
                // A cancelled run leaves no status text.
                labelConvertingState.Text = string.Empty;
            }
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Состояние конвертера управляет доступностью настройкой формы.
        /// Оно отображается изменением положения движка на шкале и доступности
        /// элементов управления.
        /// </summary>
        private State Converting
        {
            // Write-only: the form never reads its state back, and each assignment is pushed into
            // the controls at once.
            set
            {
                switch (value)
                {
                    case State.Converting: // Бежит волна на шкале.
                        // Locks the path controls so the file names cannot change while DoWork
                        // reads them.
                        ControlsEnabled = false;
                        buttonConvert.Enabled = false;
                        buttonStop.Enabled = true;
                        labelConvertingState.Text = statusTextConvertingInProgress;
                        // Marquee animates without a value because the conversion reports no
                        // progress.
                        progressBar.Style = ProgressBarStyle.Marquee;
                        break;
                    case State.Idle: // По умолчанию.
                        // Blocks style is restored before the completion handler sets Value, since
                        // Marquee style does not display it.
                        progressBar.Style = ProgressBarStyle.Blocks;
                        labelConvertingState.Text = string.Empty;
                        buttonStop.Enabled = false;
                        buttonConvert.Enabled = true;
                        ControlsEnabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Доступность элементов управления.
        /// </summary>
        private bool ControlsEnabled
		{
            set
            {
                // The labels are toggled with their inputs so they grey out too; the Convert and
                // Stop buttons are handled separately by Converting.
                labelSourceKatoFile.Enabled = value;
                labelTargetKatoFile.Enabled = value;
                textBoxSourceFile.Enabled = value;
                textBoxDestFile.Enabled = value;
                buttonOpenKatoFile.Enabled = value;
                buttonSaveKatoFile.Enabled = value;
            }
        }

		#endregion

        #region Инициализация и освобождение элементов формы.

        /// <summary>
        /// Освобождение используемых ресурсов.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on a call from Dispose() rather than from a finalizer,
            // and only if it is not null.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Создание и размещение элементов управления формы.
        /// </summary>
        private void InitializeComponent()
        {
            labelSourceKatoFile = new Label();
            openFileDialog = new OpenFileDialog();
            saveFileDialog = new SaveFileDialog();
            textBoxSourceFile = new TextBox();
            buttonOpenKatoFile = new Button();
            labelTargetKatoFile = new Label();
            textBoxDestFile = new TextBox();
            buttonSaveKatoFile = new Button();
            progressBar = new ProgressBar();
            buttonConvert = new Button();
            buttonStop = new Button();
            convertingThread = new BackgroundWorker();
            labelConvertingState = new Label();
            buttonClose = new Button();
            SuspendLayout();
            // 
            // labelSourceKatoFile
            // 
            labelSourceKatoFile.AutoSize = true;
            labelSourceKatoFile.Location = new Point(12, 9);
            labelSourceKatoFile.Name = "labelSourceKatoFile";
            labelSourceKatoFile.Size = new Size(90, 13);
            labelSourceKatoFile.TabIndex = 0;
            labelSourceKatoFile.Text = "Исходный файл:";
            // 
            // openFileDialog
            // 
            openFileDialog.DefaultExt = "bas";
            openFileDialog.Filter = "Файлы bas (*.bas)|*.bas|Все файлы|*.*";
            // 
            // saveFileDialog
            // 
            saveFileDialog.DefaultExt = "bas";
            saveFileDialog.Filter = "Файлы bas (*.bas)|*.bas|Все файлы|*.*";
            // 
            // textBoxSourceFile
            // 
            textBoxSourceFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBoxSourceFile.Location = new Point(12, 25);
            textBoxSourceFile.Name = "textBoxSourceFile";
            textBoxSourceFile.ReadOnly = true;
            textBoxSourceFile.Size = new Size(273, 20);
            textBoxSourceFile.TabIndex = 1;
            // 
            // buttonOpenKatoFile
            // 
            buttonOpenKatoFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonOpenKatoFile.Location = new Point(291, 24);
            buttonOpenKatoFile.Name = "buttonOpenKatoFile";
            buttonOpenKatoFile.Size = new Size(24, 23);
            buttonOpenKatoFile.TabIndex = 2;
            buttonOpenKatoFile.Text = "...";
            buttonOpenKatoFile.UseVisualStyleBackColor = true;
            buttonOpenKatoFile.Click += buttonOpenFile_Click;
            // 
            // labelTargetKatoFile
            // 
            labelTargetKatoFile.AutoSize = true;
            labelTargetKatoFile.Location = new Point(12, 48);
            labelTargetKatoFile.Name = "labelTargetKatoFile";
            labelTargetKatoFile.Size = new Size(172, 13);
            labelTargetKatoFile.TabIndex = 0;
            labelTargetKatoFile.Text = "Файл, в который конвертируем:";
            // 
            // textBoxDestFile
            // 
            textBoxDestFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBoxDestFile.Location = new Point(12, 64);
            textBoxDestFile.Name = "textBoxDestFile";
            textBoxDestFile.ReadOnly = true;
            textBoxDestFile.Size = new Size(273, 20);
            textBoxDestFile.TabIndex = 1;
            // 
            // buttonSaveKatoFile
            // 
            buttonSaveKatoFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonSaveKatoFile.Location = new Point(291, 62);
            buttonSaveKatoFile.Name = "buttonSaveKatoFile";
            buttonSaveKatoFile.Size = new Size(24, 23);
            buttonSaveKatoFile.TabIndex = 2;
            buttonSaveKatoFile.Text = "...";
            buttonSaveKatoFile.UseVisualStyleBackColor = true;
            buttonSaveKatoFile.Click += buttonSaveFile_Click;
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(12, 114);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(303, 23);
            progressBar.TabIndex = 3;
            // 
            // buttonConvert
            // 
            buttonConvert.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonConvert.AutoSize = true;
            buttonConvert.Location = new Point(12, 155);
            buttonConvert.Name = "buttonConvert";
            buttonConvert.Size = new Size(100, 23);
            buttonConvert.TabIndex = 4;
            buttonConvert.Text = "Конвертировать";
            buttonConvert.UseVisualStyleBackColor = true;
            buttonConvert.Click += buttonConvert_Click;
            // 
            // buttonStop
            // 
            buttonStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonStop.AutoSize = true;
            buttonStop.Enabled = false;
            buttonStop.Location = new Point(118, 155);
            buttonStop.Name = "buttonStop";
            buttonStop.Size = new Size(75, 23);
            buttonStop.TabIndex = 5;
            buttonStop.Text = "Стоп";
            buttonStop.UseVisualStyleBackColor = true;
            buttonStop.Click += buttonStop_Click;
            // 
            // convertingThread
            // 
            convertingThread.WorkerSupportsCancellation = true;
            convertingThread.DoWork += convertingThread_DoWork;
            convertingThread.RunWorkerCompleted += convertingThread_RunWorkerCompleted;
            // 
            // labelConvertingState
            // 
            labelConvertingState.AutoSize = true;
            labelConvertingState.Location = new Point(15, 98);
            labelConvertingState.Name = "labelConvertingState";
            labelConvertingState.Size = new Size(0, 13);
            labelConvertingState.TabIndex = 6;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonClose.Location = new Point(240, 155);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(75, 23);
            buttonClose.TabIndex = 7;
            buttonClose.Text = "Выход";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(327, 191);
            Controls.Add(buttonClose);
            Controls.Add(labelConvertingState);
            Controls.Add(buttonStop);
            Controls.Add(buttonConvert);
            Controls.Add(progressBar);
            Controls.Add(buttonSaveKatoFile);
            Controls.Add(buttonOpenKatoFile);
            Controls.Add(textBoxDestFile);
            Controls.Add(textBoxSourceFile);
            Controls.Add(labelTargetKatoFile);
            Controls.Add(labelSourceKatoFile);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            FormClosing += MainForm_FormClosing;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
	}
}
