/*
 * Runs an external command to completion and gathers standard output and standard error into one
 * buffer in arrival order. Any exception from starting or waiting becomes a failed result carrying
 * the exception text instead of propagating.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace YeAndroidDbSyner
{
    public static class ProcessHelper
    {
        public class RunResult
        {
            public bool Success { get; set; }

            public int ExitCode { get; set; }

            public string OutputString { get; set; }
        }

        /// <summary>
        /// 运行外部程序，读取其标准输出和标准错误，等待其退出。
        /// </summary>
        public static RunResult Run(Encoding encoding, string fileName, string arguments)
        {
            // Mono 按字面名字查找相对路径的程序，并把参数里的反斜杠当作转义符丢掉。
            if (Path.DirectorySeparatorChar != '\\')
            {
                fileName = fileName.Replace('\\', '/');
                arguments = arguments.Replace('\\', '/');
            }

            var output = new StringBuilder();
            try
            {
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(fileName, arguments)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        StandardOutputEncoding = encoding,
                        StandardErrorEncoding = encoding
                    };
                    // One handler serves both streams: a null Data marks end of stream and is
                    // skipped, and each line gets a '\n' terminator on every platform.
                    DataReceivedEventHandler append = (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            // Events from the two streams may arrive concurrently, so appends to
                            // the shared builder are locked.
                            lock (output)
                            {
                                output.Append(e.Data).Append('\n');
                            }
                        }
                    };
                    process.OutputDataReceived += append;
                    process.ErrorDataReceived += append;
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless wait also waits for the asynchronous readers to reach end
                    // of stream, so the buffer is complete when it is read below.
                    process.WaitForExit();
                    return new RunResult { Success = true, ExitCode = process.ExitCode, OutputString = output.ToString() };
                }
            }
            catch (Exception exp)
            {
                // ExitCode stays 0 here, so callers must check Success rather than the exit code.
                return new RunResult { Success = false, OutputString = exp.ToString() };
            }
        }
    }
}
