using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Updater.Tests
{
    // One update server for all tests (appSettings is read once): a folder that UpdateServer points at (file:///).
    // A timer answers the dialog and the message boxes (not "Информация" before an error: the program's exit closes it), and bounds each test in time.
    public class UpdateTests : IDisposable
    {
        private static readonly string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update-server");
        private static readonly string released = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsFormsApp14.exe");
        private readonly DateTime deadline = DateTime.Now.AddSeconds(30);
        private readonly List<string> shown = new List<string>();
        private readonly Timer answers = new Timer { Interval = 100 };
        private string pick;

        static UpdateTests()
        {
            Directory.CreateDirectory(Path.Combine(server, "raw"));
            Directory.CreateDirectory(Path.Combine(server, "releases"));
            var config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
            config.AppSettings.Settings["UpdateServer"].Value = new Uri(server + "/").AbsoluteUri;
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public UpdateTests()
        {
            File.WriteAllText(Path.Combine(server, "raw", "version"), "0.2");
            File.Copy(released, Path.Combine(server, "releases", "WindowsFormsApp14.exe"), true);
            answers.Tick += Answer;
            answers.Start();
        }

        public void Dispose()
        {
            answers.Dispose();
            if (pick != null)
                Directory.Delete(Path.GetDirectoryName(pick), true);
        }

        private void Answer(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")
                {
                    shown.Add(form.Text);
                    if (pick != null)
                        form.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = pick;
                    form.Controls.OfType<Button>().Single(b => b.Text == (pick != null ? "Open" : "Cancel")).PerformClick();
                }
                else if (form.GetType().Name == "MessageBoxForm" && (form.Text != "Информация" || shown.Contains("Ошибка")))
                {
                    shown.Add(form.Text);
                    form.Close();
                }
            }
            if (DateTime.Now > deadline)
                Application.Exit();
        }

        [Fact]
        public void StartExitsByItselfWhenUpToDate()
        {
            File.WriteAllText(Path.Combine(server, "raw", "version"), " 0.1\n");
            var before = Application.OpenForms.Cast<Form>().ToArray();

            typeof(Update).Assembly.EntryPoint.Invoke(null, null);

            Assert.True(DateTime.Now < deadline);
            var opened = Assert.IsType<Update>(Application.OpenForms.Cast<Form>().Except(before).Single());
            Assert.True(opened.IsDisposed);
        }

        [Fact]
        public void UpdateStopsThePickedCleanerAndReplacesItWithTheRelease()
        {
            string folder = Directory.CreateDirectory(Path.Combine(server, "cleaner")).FullName;
            pick = Path.Combine(folder, "Windows.exe");
            File.Copy("/bin/sleep", pick);
            Process cleaner = Process.Start(pick, "60");
            var form = new Update();

            form.Show();

            Assert.True(DateTime.Now < deadline);
            Assert.True(form.IsDisposed);
            Assert.True(cleaner.WaitForExit(5000));
            Assert.Equal(File.ReadAllBytes(released), File.ReadAllBytes(pick));
            Assert.False(File.Exists(Path.Combine(folder, "update.exe")));
        }

        [Fact]
        public void FailedDownloadShowsTheError()
        {
            File.Delete(Path.Combine(server, "releases", "WindowsFormsApp14.exe"));
            pick = Path.Combine(Directory.CreateDirectory(Path.Combine(server, "cleaner")).FullName, "Windows.exe");
            File.WriteAllText(pick, "");
            using (var form = new Update())
            {
                form.Show();

                Assert.Contains("Ошибка", shown);
            }
        }

        [Fact]
        public void NoCleanerPickedShowsTheErrorAndTheButtonChecksAgain()
        {
            using (var form = new Update())
            {
                form.Show();

                Assert.False(form.IsDisposed);
                Assert.Equal(new[] { "Выберите файл клинера (Windows.exe)", "Ошибка" }, shown);
                Assert.Equal(2, Directory.GetFiles(server, "*", SearchOption.AllDirectories).Length);

                form.Controls.OfType<Button>().Single(b => b.Text == "Обновить").PerformClick();

                Assert.Equal(4, shown.Count);
                Assert.Equal("Обновление", form.Text);
            }
        }
    }
}
