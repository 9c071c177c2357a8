using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Updater
{
    public class Update : Form
    {
        private System.Windows.Forms.Button buttonUpdate;
        private WebClient client = new WebClient();
        private System.ComponentModel.IContainer components = null;

        public Update()
        {
            InitializeComponent();
        }

        private void Update_Load(object sender, EventArgs e)
        {
            CheckForUpdates();
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            CheckForUpdates();
        }

        private void CheckForUpdates()
        {
            try
            {
                string latestVersionContent = client.DownloadString(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "raw/version").Trim();

                if (latestVersionContent == "0.1")
                {
                    // If version is 0.1, just exit the update program
                    Application.Exit();
                    return;
                }
                else
                {
                    // If new version is available, proceed with update logic
                    // Prompt user to select old cleaner path
                    string cleanerPath = PromptForCleanerPath();
                    if (string.IsNullOrEmpty(cleanerPath) || !File.Exists(cleanerPath))
                    {
                        MessageBox.Show("Пожалуйста, укажите правильный путь до клинера.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Kill WindowsFormsApp14 process immediately
                    KillProcessByName("WindowsFormsApp14");

                    // Kill cleaner process
                    KillCleanerProcess(cleanerPath);

                    // Delete old cleaner file
                    string oldCleanerName = Path.GetFileName(cleanerPath);
                    File.Delete(cleanerPath);

                    // Temporary download path next to the old cleaner
                    string downloadPath = Path.Combine(Path.GetDirectoryName(cleanerPath), "update.exe");

                    // Rename the download to the old cleaner's filename once it completes (a new client, so no earlier handler runs again)
                    client = new WebClient();
                    client.DownloadFileCompleted += (s, e) =>
                    {
                        if (e.Error != null || e.Cancelled)
                        {
                            MessageBox.Show("Не удалось загрузить обновление.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        string newFilename = Path.Combine(Path.GetDirectoryName(cleanerPath), oldCleanerName);
                        File.Move(downloadPath, newFilename);

                        // After successful download, proceed with additional actions
                        Process.Start(newFilename);
                        Application.Exit();
                    };

                    // Start downloading new cleaner
                    client.DownloadFileAsync(new Uri(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "releases/WindowsFormsApp14.exe"), downloadPath);
                }

                MessageBox.Show("Обновление началось, ожидайте завершения загрузки.", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception)
            {
            }
        }

        private string PromptForCleanerPath()
        {
            // Prompt user to select cleaner executable path
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Executable files (*.exe)|*.exe";
                openFileDialog.Title = "Выберите файл клинера (Windows.exe)";

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return openFileDialog.FileName;
                }
            }

            return string.Empty;
        }

        private void KillCleanerProcess(string cleanerPath)
        {
            try
            {
                Process[] cleanerProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(cleanerPath));
                foreach (var process in cleanerProcesses)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        private void KillProcessByName(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // buttonUpdate
            this.buttonUpdate.Location = new System.Drawing.Point(100, 100);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(120, 40);
            this.buttonUpdate.TabIndex = 0;
            this.buttonUpdate.Text = "Обновить";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // Update
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.buttonUpdate);
            this.Name = "Update";
            this.Text = "Обновление";
            this.Load += new System.EventHandler(this.Update_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
