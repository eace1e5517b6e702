using System;
using System.Collections.Generic;
using System.IO;

namespace PELVOVANSupportTool
{
    /// <summary>
    /// Collects every source into a package without the window, from the command line:
    /// <c>package [password [folder ...]]</c>. Without a password one is made and logged. Wrong
    /// arguments throw <see cref="AutoCollectException"/>, a failing run
    /// <see cref="SessionException"/>.
    /// </summary>
    internal sealed class AutoCollectSession : IDisposable
    {
        private string packagePath;
        private string password;
        private bool passwordCreated;
        private List<string> folders = new List<string>();
        private ProgressHandler progressHandler;

        /// <summary>
        /// One argument: the package to write.
        /// </summary>
        public AutoCollectSession(string packagePath)
            : this(new string[] { packagePath })
        {
        }

        /// <summary>
        /// The package to write, then the password, then the folders to collect as well.
        /// </summary>
        public AutoCollectSession(string[] args)
        {
            if (args == null || args.Length == 0 || string.IsNullOrWhiteSpace(args[0]))
                throw new AutoCollectException("The package to write is missing.", null);
            foreach (string arg in args)
            {
                // Switches are not taken, so an argument that looks like one is a mistake.
                if (string.IsNullOrEmpty(arg) || arg.StartsWith("-"))
                    throw new AutoCollectException("Unknown argument.", arg);
            }

            string directory;
            try
            {
                this.packagePath = Path.GetFullPath(args[0]);
                directory = Path.GetDirectoryName(this.packagePath);
            }
            catch (Exception ex)
            {
                throw new AutoCollectException("The package path is not valid: " + ex.Message, args[0]);
            }
            if (directory == null || !Directory.Exists(directory))
                throw new AutoCollectException("The folder of the package does not exist.", args[0]);

            if (args.Length > 1)
            {
                this.password = args[1];
            }
            else
            {
                this.password = MainViewModel.CreatePassword();
                this.passwordCreated = true;
            }

            for (int i = 2; i < args.Length; i++)
            {
                if (!Directory.Exists(args[i]))
                    throw new AutoCollectException("The folder does not exist.", args[i]);
                this.folders.Add(Path.GetFullPath(args[i]));
            }
        }

        public string GetPackagePath()
        {
            return this.packagePath;
        }

        public string GetPassword()
        {
            return this.password;
        }

        public void AddProgressHandler(ProgressHandler handler)
        {
            this.progressHandler += handler;
        }

        public void RemoveProgressHandler(ProgressHandler handler)
        {
            this.progressHandler -= handler;
        }

        /// <summary>
        /// Collects every source into the package.
        /// </summary>
        public void Run()
        {
            MainViewModel viewModel = Program.GetMainViewModel();
            foreach (string folder in this.folders)
                viewModel.AddFolder(folder);

            SourceGroup group = new SourceGroup();
            foreach (KeyValuePair<string, DataSourceBase> source in viewModel.CreateSources())
                group.AddSource(source.Key, source.Value);

            ProgressHandler handler = new ProgressHandler(OnProgress);
            viewModel.AddProgressHandler(handler);
            try
            {
                viewModel.WritePackage(group, this.packagePath, this.password);
            }
            catch (IOException ex)
            {
                throw new SessionException("The package could not be written.", this.packagePath, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new SessionException("The package could not be written.", this.packagePath, ex);
            }
            finally
            {
                viewModel.RemoveProgressHandler(handler);
                group.Dispose();
            }

            Program.GetLogger().Info("Package written: {0}", new object[] { this.packagePath });
            if (this.passwordCreated)
                Program.GetLogger().Info("Package password: {0}", new object[] { this.password });
        }

        public void Dispose()
        {
            this.progressHandler = null;
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            ProgressHandler handler = this.progressHandler;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// The arguments are wrong; the tool shows its usage.
        /// </summary>
        [Serializable]
        public sealed class AutoCollectException : Exception
        {
            private string argument;

            public AutoCollectException(string message, string argument)
                : base(message)
            {
                this.argument = argument;
            }

            /// <summary>
            /// The message, with the argument it is about.
            /// </summary>
            public string GetDetails()
            {
                return this.argument == null ? this.Message : this.Message + " (" + this.argument + ")";
            }
        }

        /// <summary>
        /// The collection could not be completed.
        /// </summary>
        [Serializable]
        public sealed class SessionException : Exception
        {
            private string path;

            public SessionException(string message, string path, Exception innerException)
                : base(message, innerException)
            {
                this.path = path;
            }

            /// <summary>
            /// The message, with the path it is about and the cause.
            /// </summary>
            public string GetDetails()
            {
                string details = this.Message + " (" + this.path + ")";
                if (this.InnerException != null)
                    details += " " + this.InnerException.Message;
                return details;
            }
        }
    }
}
