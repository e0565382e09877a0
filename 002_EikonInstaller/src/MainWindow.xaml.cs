using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace EikonInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays 0 until the background run returns, so getExitCode is only meaningful after
        /// display or displayExtraction has come back.
        /// </summary>
        private int exitCode = 0;
        private InstallCommand install = null;
        /// <summary>
        /// One-based step index. StartProcessing overwrites it before any sub-step progress is
        /// computed.
        /// </summary>
        int _currentStep = 1;
        bool finishFlag = false;
        private int _allTotalSteps;

        public MainWindow()
        {
            InitializeComponent();

            // Initialize the progress bar.
            theProgressBar.Value = 0.00;
            theProgressText.Visibility = Visibility.Visible;

            // To allow the user to drag the window.
            MouseLeftButtonDown += delegate { DragMove(); };

            // Every close request, including the Exit button, is canceled until FinishExecution
            // sets finishFlag.
            Closing += new CancelEventHandler(ClosedWindow);
        }

        /// <summary>
        /// Must run before display or displayExtraction, which call into install without a null
        /// check.
        /// </summary>
        public void Initialize(InstallCommand install)
        {
            this.install = install;
            // Exit button stays hidden until the execution fails
            ExitButton.Visibility = Visibility.Hidden;
        }

        // display MainWindow normally
        public void display()
        {
            // Run the actual install 
            // Running this in a separated thread to enable progress bar for updating the status
            var taskRunningWorkflow = Task.Factory.StartNew(() =>
            {
                // Progress calls from this worker go through Dispatcher.Invoke, so the worker
                // waits for each update while ShowDialog keeps the UI thread pumping messages.
                try
                {
                    exitCode = install.Execute(this);
                }
                catch (Exception)
                {
                    // Shows the Exit button, so the window can still be closed; -2 is the installer's Error code.
                    exitCode = -2;
                    FinishExecution(exitCode);
                }
            });

            this.ShowDialog();

            // Waiting here makes sure exitCode has been written before the caller reads it.
            Task.WaitAll(taskRunningWorkflow);
        }

        // display MainWindow when Extracting .eik
        public void displayExtraction()
        {
            // Run the actual install 
            // Running this in a separated thread to enable progress bar for updating the status
            var taskRunningWorkflow = Task.Factory.StartNew(() =>
            {
                try
                {
                    exitCode = install.ExtractFile(this);
                }
                catch (Exception)
                {
                    exitCode = -2;
                    FinishExecution(exitCode);
                }
            });

            this.ShowDialog();

            Task.WaitAll(taskRunningWorkflow);
        }
        public int getExitCode()
        {
            return this.exitCode;
        }

        public void ClosedWindow(object sender, CancelEventArgs e)
        {
            if (!finishFlag)
            {
                e.Cancel = true;
            }
        }

        // Start progress step
        public void StartProcessing(int currentStep, int totalSteps)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                // close topmost after start line.
                this.Topmost = false;

                _allTotalSteps = totalSteps;
                _currentStep = currentStep;
                // Puts the bar at the start of the given step, e.g. Maximum 100, 4 steps, step 3
                // gives 50.
                theProgressBar.Value = (currentStep - 1) * (theProgressBar.Maximum / totalSteps);
            }));
        }

        // Set progress value between steps
        public void SetProgressValueSubStep(int valueStep, int subtotalSteps)
        {
            double value = 0;

            this.Dispatcher.Invoke((Action)(() =>
            {  
                // Clamps the sub-step into 0..subtotalSteps, so the computed point stays inside
                // the current step.
                if (valueStep > subtotalSteps)
                {
                    valueStep = subtotalSteps;
                }else if (valueStep < 0)
                {
                    valueStep = 0;
                }

                // Relies on StartProcessing having set _allTotalSteps first.
                double unitStep = theProgressBar.Maximum / _allTotalSteps;

                // E.g. Maximum 100, 4 steps, step 2, subtotal 10, valueStep 5: 25 + 5 * 2.5 =
                // 37.5.
                value = (this._currentStep - 1) * unitStep + valueStep * (unitStep / subtotalSteps);
            
                if (value > theProgressBar.Maximum)
                {
                    theProgressBar.Value = theProgressBar.Maximum;

                } else if(value < theProgressBar.Minimum)
                {
                    theProgressBar.Value = theProgressBar.Minimum;

                }else if(value < theProgressBar.Value)
                {
                    // When the bar is already past the computed point it is not pulled back.
                    // Instead it covers valueStep/subtotalSteps of the gap to this step's end,
                    // e.g. bar 40, end 50, 5 of 10 gives 45.
                    value = theProgressBar.Value + valueStep * ((this._currentStep * unitStep - theProgressBar.Value) / subtotalSteps);

                    theProgressBar.Value = value;
                }
                else
                {
                    theProgressBar.Value = value;
                }
            }));
        }

        // Set progress text between steps
        public void SetProgressText(String message)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                theProgressText.Text = message;
            }));
        }

        // time to finish and show exit button if fail
        public void FinishExecution(int exitCode)
        {
            // Set before the UI update, so any close issued afterwards is no longer canceled.
            this.finishFlag = true;

            this.Dispatcher.Invoke((Action)(() =>
            {
                if (exitCode == 0)
                {
                    // On success the window is only hidden. On failure it stays visible with the
                    // Exit button, which can now close it.
                    this.Visibility = Visibility.Hidden;

                }
                else
                {
                    ExitButton.Visibility = Visibility.Visible;
                }
            }));
        }


        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
