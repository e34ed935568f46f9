// Stand-in for Apache FOP (org.apache.fop.apps: FopFactory, Fop) as converted by IKVM, which is
// not available: rendering is handed to Debian's `fop` command (package fop), which is given the
// configuration and the XSL-FO file and writes the output file.
using System;
using System.Diagnostics;
using System.IO;

namespace org.apache.fop.apps
{
    /// <summary>
    /// Holds the FOP configuration and the base directory that relative paths resolve against.
    /// </summary>
    public class FopFactory
    {
        private FopFactory(string baseDirectory, byte[] configuration)
        {
            BaseDirectory = baseDirectory;
            Configuration = configuration;
        }

        internal string BaseDirectory { get; }
        internal byte[] Configuration { get; }

        public static FopFactory newInstance(java.net.URI baseUri, java.io.InputStream configuration)
        {
            using var buffer = new MemoryStream();
            configuration.Stream.CopyTo(buffer);
            return new FopFactory(baseUri.Uri.LocalPath, buffer.ToArray());
        }

        public Fop newFop(string outputFormat, java.io.OutputStream output) => new(this, outputFormat, output);
    }

    /// <summary>
    /// One rendering into an output stream; its default handler receives the XSL-FO document.
    /// </summary>
    public class Fop
    {
        private readonly FopFactory _factory;
        private readonly string _outputFormat;
        private readonly java.io.OutputStream _output;

        internal Fop(FopFactory factory, string outputFormat, java.io.OutputStream output)
        {
            _factory = factory;
            _outputFormat = outputFormat;
            _output = output;
        }

        public org.xml.sax.helpers.DefaultHandler getDefaultHandler() => new(this);

        /// <summary>
        /// Runs `fop -c config -fo file -pdf out` (the command's output option for the format)
        /// and writes the result into the output stream.
        /// </summary>
        internal void Render(string foFile)
        {
            var format = _outputFormat switch
            {
                "application/pdf" => "-pdf",
                "application/postscript" => "-ps",
                "image/png" => "-png",
                _ => throw new NotSupportedException($"Output format '{_outputFormat}' is not supported.")
            };
            var workDirectory = Directory.CreateTempSubdirectory("fop");
            try
            {
                var configFile = Path.Combine(workDirectory.FullName, "fop.xconf");
                var outputFile = Path.Combine(workDirectory.FullName, "output");
                File.WriteAllBytes(configFile, _factory.Configuration);

                var startInfo = new ProcessStartInfo("fop")
                {
                    WorkingDirectory = _factory.BaseDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                foreach (var argument in new[] { "-c", configFile, "-fo", Path.GetFullPath(foFile), format, outputFile })
                    startInfo.ArgumentList.Add(argument);

                using var process = Process.Start(startInfo)!;
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 || !File.Exists(outputFile))
                    throw new InvalidOperationException($"fop failed with exit code {process.ExitCode}: {errors.Result}");

                var bytes = File.ReadAllBytes(outputFile);
                _output.write(bytes, 0, bytes.Length);
                _output.flush();
            }
            finally
            {
                workDirectory.Delete(true);
            }
        }
    }
}

namespace org.xml.sax.helpers
{
    /// <summary>
    /// The receiver of a transformed document; here it is always a FOP rendering.
    /// </summary>
    public class DefaultHandler
    {
        internal DefaultHandler(org.apache.fop.apps.Fop fop) => Fop = fop;

        internal org.apache.fop.apps.Fop Fop { get; }
    }
}
