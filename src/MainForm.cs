/*
 * Renames batches of APK files using a name template. The template is filled with each package's
 * signing-certificate owner, a shortened fingerprint, the package name, the label and the version.
 * Files come either from command-line arguments at load or from a drag-drop onto the form, and
 * either way the path array goes to a BackgroundWorker whose DoWork handles them one at a time.
 * For each file it extracts the certificate with 7za, reads it with keytool, reads the badging
 * with aapt, then moves the file to its new name, counting failures and writing their details to a
 * log. Progress updates the bar and label, and completion closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using YeAndroidDbSyner;

namespace YeApkBatchRename
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Filled by ReadConfig in MainForm_Load; the worker reads AaptPath, KeytoolPath and
        /// NewFileNamePattern from it for every file.
        /// </summary>
        private readonly Config _config = new Config();

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the worker thread with the path array as e.Argument. Each iteration ends either
        /// in a rename and successCount++, or in errorCount++ with details appended to errors and a
        /// continue to the next file.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            int successCount = 0;
            int errorCount = 0;
            // Holds, for each failed file, its original path followed by the failure details; a
            // successful file's path is removed again at the end of its iteration.
            var errors = new List<string>();

            var apkFilePaths = (string[])e.Argument;
            for (int i = 0; i < apkFilePaths.Length; i++)
            {
                // Reports the zero-based index rather than a percentage; ProgressChanged adds one
                // so the first file shows as 1/N.
                backgroundWorker1.ReportProgress(i);

                string apkFilePathOld = apkFilePaths[i];
                string apkFilePath = apkFilePathOld;
                // Added first so that any failure below has the path as the header of its details;
                // the RemoveAt on success relies on it still being the last entry.
                errors.Add(apkFilePathOld);

                try
                {
                    // 获取证书用户和序列号：开始
                    {
                        // A new random folder under the temp path for each file keeps the
                        // extracted certificates of different APKs apart.
                        string apkCertFileTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        Directory.CreateDirectory(apkCertFileTempPath);
                        // Extracts every .RSA and .DSA under META-INF without folder paths,
                        // recursing, treating the APK as a ZIP and overwriting without prompts;
                        // any positive exit code counts as failure.
                        ProcessHelper.RunResult result = ProcessHelper.Run(Encoding.Default, "Tools\\7za.exe", string.Format("e \"{0}\" -o\"{1}\" META-INF\\*.RSA META-INF\\*.DSA -r -tZIP -aoa -y", apkFilePath, apkCertFileTempPath));
                        if (!result.Success || result.ExitCode > 0)
                        {
                            errors.Add("7za执行ExitCode：" + result.ExitCode);
                            errors.Add("7za执行返回内容：");
                            errors.Add(result.OutputString);
                            Directory.Delete(apkCertFileTempPath, true);
                            errorCount++;
                            continue;
                        }

                        string[] apkCertFilePaths = Directory.GetFiles(apkCertFileTempPath);
                        // Exactly one signature file is required because keytool is given a single
                        // file; zero files and several files both fail the APK.
                        if (apkCertFilePaths.Length == 0)
                        {
                            errors.Add("7za解压得到的RSA文件为空！");
                            errors.Add(apkCertFileTempPath);
                            errorCount++;
                            continue;
                        }
                        if (apkCertFilePaths.Length > 1)
                        {
                            errors.Add("7za解压得到的RSA文件不唯一！");
                            errors.Add(apkCertFileTempPath);
                            errorCount++;
                            continue;
                        }
                        string apkCertFilePath = apkCertFilePaths[0];

                        // keytool -printcert prints the certificate's owner and fingerprints as
                        // text, which the regexes below parse.
                        result = ProcessHelper.Run(Encoding.Default, _config.KeytoolPath, string.Format("-printcert -file \"{0}\"", apkCertFilePath));
                        if (!result.Success || result.ExitCode > 0)
                        {
                            errors.Add("Keytool执行ExitCode：" + result.ExitCode);
                            errors.Add("Keytool执行返回内容：");
                            errors.Add(result.OutputString);
                            Directory.Delete(apkCertFileTempPath, true);
                            errorCount++;
                            continue;
                        }

                        // Owner fallbacks go from most to least specific: the value after an N= up
                        // to a comma (so "CN=Foo, OU=Bar" yields "Foo"), then N= up to the next =
                        // or line end, then any =value before a comma, then any =value ending a
                        // line. Group 1 is empty when a pattern fails, which is what each
                        // IsNullOrEmpty test checks.
                        string apkCertOwner = Regex.Match(result.OutputString, @"N=([^=\n]+),").Groups[1].Value;
                        if (string.IsNullOrEmpty(apkCertOwner))
                        {
                            apkCertOwner = Regex.Match(result.OutputString, @"N=([^=\n]+)").Groups[1].Value;
                        }
                        if (string.IsNullOrEmpty(apkCertOwner))
                        {
                            apkCertOwner = Regex.Match(result.OutputString, @"=([^=\n]+),").Groups[1].Value;
                        }
                        if (string.IsNullOrEmpty(apkCertOwner))
                        {
                            apkCertOwner = Regex.Match(result.OutputString, @"=([^=\n]+)\n").Groups[1].Value;
                        }

                        // Matches 32 colon-separated two-character pairs that end a line, the size
                        // of a SHA-256 fingerprint. Removing the colons leaves 64 characters, and
                        // the loop keeps those at indexes 0, 8, …, 56, so "AB:CD:…" contributes
                        // 'A' first and the result is eight lowercase characters. With no match
                        // the string is empty, the indexing throws, and the catch records the
                        // file.
                        string apkCertFingerprint = Regex.Match(result.OutputString, @"([0-9A-Za-z]{2}(:[0-9A-Za-z]{2}){31})\n").Groups[1].Value;
                        string tempApkCertFingerprint = "";
                        apkCertFingerprint = apkCertFingerprint.Replace(":", "");
                        for (int j = 0; j < 8; j++)
                        {
                            tempApkCertFingerprint += apkCertFingerprint[j * 8];
                        }
                        apkCertFingerprint = tempApkCertFingerprint.ToLower();

                        // The count checks above leave the temporary folder behind, as the log
                        // names it.
                        Directory.Delete(apkCertFileTempPath, true);
                        // END
                        // 获取证书用户和序列号：结束

                        // 获取应用包名版本名字：开始
                        string apkTempFile = Path.Combine(Path.GetDirectoryName(apkFilePath), Path.GetRandomFileName() + ".apk");
                        // From here apkFilePath names a random .apk beside the original, so every
                        // later failure path, including the catch, moves the file back to
                        // apkFilePathOld.
                        File.Move(apkFilePath, apkTempFile);
                        apkFilePath = apkTempFile;

                        result = ProcessHelper.Run(Encoding.UTF8, _config.AaptPath, "d badging \"" + apkFilePath + "\"");
                        // A non-zero exit that still produced output goes on to parsing; only a
                        // failed run, or an empty output with a positive exit code, aborts.
                        if (!result.Success || ((result.OutputString.Length == 0) && (result.ExitCode > 0)))
                        {
                            File.Move(apkFilePath, apkFilePathOld);
                            errors.Add("aapt执行ExitCode：" + result.ExitCode);
                            errors.Add("aapt执行返回内容：");
                            errors.Add(result.OutputString);
                            errorCount++;
                            continue;
                        }
                        string appPackageName = Regex.Match(result.OutputString, @"package: name='([^']+)'").Groups[1].Value;
                        // Label fallback order: zh-CN, zh-HK, zh-TW, the default label, the
                        // application line, es-US, es, any other localized label, and finally the
                        // launchable activity's label. An empty label is allowed; only the package
                        // name and version name are required below.
                        string appLabel = Regex.Match(result.OutputString, @"application-label-zh-CN:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application-label-zh-HK:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application-label-zh-TW:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application-label:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application: label='([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application-label-es-US:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application-label-es:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"application-label[^:]+:'([^']+)'").Groups[1].Value;
                        if (appLabel.Length == 0)
                            appLabel = Regex.Match(result.OutputString, @"launchable-activity: .+ label='([^']+)'").Groups[1].Value;
                        appLabel = appLabel.Trim();
                        // Requiring a quote and space right before versionName excludes keys that
                        // merely end in versionName, such as platformBuildVersionName.
                        string appVersionName = Regex.Match(result.OutputString, @"' versionName='([^']+)'").Groups[1].Value;
                        if ((appPackageName.Length == 0) || (appVersionName.Length == 0))
                        {
                            File.Move(apkFilePath, apkFilePathOld);
                            errors.Add("获取APK信息为空：");
                            errors.Add("appPackageName：" + appPackageName);
                            errors.Add("appLabel：" + appLabel);
                            errors.Add("appVersionName：" + appVersionName);
                            errors.Add("实际内容为：" + result.OutputString);
                            errorCount++;
                            continue;
                        }
                        // END
                        // 获取应用包名版本名字：结束

                        // 重命名：开始
                        string newFileName = _config.NewFileNamePattern.Replace("{应用包名}", appPackageName).Replace("{应用名字}", appLabel).Replace("{版本名字}", appVersionName).Replace("{APP证书用户}", apkCertOwner).Replace("{APP证书序列号}", apkCertFingerprint);
                        // Placeholders were replaced literally just above, and an empty value
                        // simply vanishes. Every character not allowed in a file name then becomes
                        // a space, so a label "A/B" gives "A B".
                        foreach (var item in Path.GetInvalidFileNameChars())
                        {
                            newFileName = newFileName.Replace(item, ' ');
                        }

                        // The temporary file sits in the original's folder, so the renamed file
                        // stays there too.
                        string newApkFilePath = Path.Combine(Path.GetDirectoryName(apkFilePath), newFileName + ".apk");
                        int repeatedIndex = 1;
                        string unsuffixedApkFilePath = newApkFilePath;
                        // On a clash the suffix counts up from the unsuffixed name, so if "n.apk"
                        // and "n_1.apk" exist the file becomes "n_2.apk".
                        while (File.Exists(newApkFilePath))
                        {
                            newApkFilePath = Path.ChangeExtension(unsuffixedApkFilePath, null) + "_" + repeatedIndex++ + Path.GetExtension(unsuffixedApkFilePath);
                        }

                        File.Move(apkFilePath, newApkFilePath);
                        // Removes the path added at the top of the iteration, so successes leave
                        // nothing in the log.
                        errors.RemoveAt(errors.Count - 1);
                        successCount++;
                        // END
                        // 重命名：结束
                    }
                }
                catch (Exception exp)
                {
                    // If the exception came before the temporary rename, apkFilePath still equals
                    // the original path, and this move leaves the file where it is.
                    File.Move(apkFilePath, apkFilePathOld);
                    errors.Add("未知异常:");
                    errors.Add(exp.ToString());
                    errorCount++;
                }
            }

            // Runs on the worker thread after the whole batch, so the form stays open until these
            // dialogs are dismissed and RunWorkerCompleted closes it.
            MessageBox.Show(string.Format("总　数：{0}\n\n成功数：{1}\n\n失败数：{2}", apkFilePaths.Length, successCount, errorCount));
            if (errorCount > 0)
            {
                // The log sits beside the executable, with the extension swapped for a
                // yy-MM-dd_HHmmss timestamp plus .log, and lists each failed path followed by its
                // details.
                string logFilePath = Application.ExecutablePath.Replace(Path.GetExtension(Application.ExecutablePath), "." + DateTime.Now.ToString("yy-MM-dd_HHmmss") + ".log");
                File.WriteAllLines(logFilePath, errors.ToArray());
                MessageBox.Show("错误详情已经输出到以下文件:\n\n" + logFilePath);
                MessageBox.Show("错误详情为:\n\n" + File.ReadAllText(logFilePath));
            }
        }

        /// <summary>
        /// Closes the form after one batch, so the program handles one argument list or one drop
        /// per run.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the file index from DoWork; adding one gives the number
            // of files started, which never exceeds Maximum because Maximum equals the array
            // length.
            progressBar1.Value = e.ProgressPercentage + 1;
            label1.Text = string.Format("{0}/{1}", progressBar1.Value, progressBar1.Maximum);
        }

        /// <summary>
        /// Ignores drops while a batch is running; Maximum is set to the file count before the
        /// empty check and serves as the total shown in the label.
        /// </summary>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || backgroundWorker1.IsBusy)
                return;

            string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            progressBar1.Maximum = filePaths.Length;
            if (progressBar1.Maximum == 0)
                return;

            backgroundWorker1.RunWorkerAsync(filePaths);
        }

        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            // Setting the Copy effect is what allows the drop; left at None, DragDrop would not
            // fire.
            e.Effect = DragDropEffects.Copy;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            this.Text = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;
            this.Text = string.Format("正在重命名中……[SyteRix.v{0}]", this.Text);

            // ReadConfig must come before the tool checks and before the worker starts, since both
            // read its paths; a failed check only returns, leaving the window open.
            _config.ReadConfig();
            if (!File.Exists(_config.AaptPath))
            {
                MessageBox.Show("请配置正确的AAPT.EXE文件所在路径");
                return;
            }
            if (!File.Exists(_config.KeytoolPath))
            {
                MessageBox.Show("请配置正确的Keytool.EXE文件所在路径");
                return;
            }

            // Argument zero is the executable itself, so Maximum is the number of files passed;
            // with none, the form waits for a drag-drop instead.
            progressBar1.Maximum = Environment.GetCommandLineArgs().Length - 1;
            if (progressBar1.Maximum == 0)
                return;

            var filePathList = new List<string>(Environment.GetCommandLineArgs());
            // Removes the executable path so that only the files reach the worker.
            filePathList.RemoveAt(0);
            backgroundWorker1.RunWorkerAsync(filePathList.ToArray());
        }
    }
}
