/*
 * These xUnit tests run two console programs, ValidationSample and xmlvalid, in-process through
 * their entry points and capture what they print to the console. The tests then check the exit
 * codes, the console text and the result and log files that xmlvalid writes. Each test instance
 * gets its own temporary directory, and Dispose deletes it recursively. The ValidationSample tests
 * cover usage, success, counting errors, warnings when no schema is given, and file problems. The
 * xmlvalid tests cover the argument count, replacing the result and log, and where the log goes.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// Both programs write to the process-wide console, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ProgramTests : IDisposable
    {
        private const string Schema = "data/osoba.xsd";
        private const string Valid = "data/osoba.xml";
        private const string Invalid = "data/bledna.xml";
        /// <summary>
        /// Files from Malformed and the result and log files of xmlvalid all go here, so Dispose
        /// removes them together.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // Runs a program through its assembly's entry point, as its command line does.
        private static (int Code, string Output) Run(string assembly, params string[] args)
        {
            // The real writer is saved first so the finally block can restore it even when the
            // entry point throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The arguments are wrapped as the single element of an object array because the
                // entry point takes one string[] parameter; an exception from it arrives wrapped
                // in TargetInvocationException.
                object code = Assembly.Load(assembly).EntryPoint.Invoke(null, new object[] { args });
                // A void entry point returns null, which is reported here as exit code 0.
                return (code as int? ?? 0, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        private string Malformed()
        {
            string path = Path.Combine(dir, "zle.xml");
            // The document has no closing root tag, so reading it stops at the end of the file.
            File.WriteAllText(path, "<osoba xmlns=\"urn:osoba\"><wiek>x</wiek>");
            return path;
        }

        [Fact]
        public void SampleWithoutArgumentsPrintsUsage()
        {
            var (code, output) = Run("ValidationSample");
            Assert.Equal(0, code);
            Assert.StartsWith("usage:", output);
        }

        [Fact]
        public void SampleReportsValidationAgainstSchema()
        {
            var (code, output) = Run("ValidationSample", Valid, Schema, "urn:osoba");
            Assert.Equal(0, code);
            Assert.Equal("Validation ok!" + Environment.NewLine, output);

            (code, output) = Run("ValidationSample", Invalid, Schema, "urn:osoba");
            Assert.Equal(-1, code);
            // Splitting on the marker and subtracting one counts its occurrences; for example,
            // three pieces mean two errors.
            Assert.Equal(2, output.Split("***Validation problem, severity:Error").Length - 1);
            Assert.Contains("Message:The element 'osoba' in namespace 'urn:osoba' has invalid child element", output);
            Assert.EndsWith("Validation failure!" + Environment.NewLine, output);
        }

        [Fact]
        public void SampleWithoutSchemaCountsWarningsAsFailure()
        {
            var (code, output) = Run("ValidationSample", Valid);
            Assert.Equal(-1, code);
            Assert.Contains("***Validation problem, severity:Warning", output);
            Assert.Contains("Could not find schema information", output);
            Assert.EndsWith("Validation failure!" + Environment.NewLine, output);
        }

        [Fact]
        public void SampleReportsOnlyTheFileProblem()
        {
            // The cases are an unreadable file and a valid file checked against a namespace the
            // schema does not declare; both should produce only a file problem.
            foreach (string[] args in new[] { new[] { Malformed(), Schema, "urn:osoba" }, new[] { Valid, Schema, "urn:inny" } })
            {
                var (code, output) = Run("ValidationSample", args);
                Assert.Equal(-1, code);
                Assert.StartsWith("***XML file problem", output);
                Assert.DoesNotContain("***Validation problem", output);
                Assert.EndsWith("Validation failure!" + Environment.NewLine, output);
            }
        }

        [Fact]
        public void XmlvalidWithWrongArgumentCountTouchesNoFile()
        {
            string result = Path.Combine(dir, "wynik.txt");
            File.WriteAllText(result, "stary");
            // Five arguments are passed where four are expected, so the program must neither
            // rewrite the existing result nor create a log.
            var (_, output) = Run("xmlvalid", Valid, Schema, "urn:osoba", result, "nadmiar");
            Assert.StartsWith("Błąd wywołania programu (2.0) - niewłaściwa liczba argumentów (5), oczekiwano (4)", output);
            Assert.Equal("stary", File.ReadAllText(result));
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void XmlvalidLogsValidDocument()
        {
            string result = Path.Combine(dir, "wynik.txt");
            Run("xmlvalid", Valid, Schema, "urn:osoba", result);
            // A valid document leaves the result file empty, while the log beside it records the
            // arguments and the success line.
            Assert.Equal("", File.ReadAllText(result));
            // The log uses \r\n line ends on every platform, so the expected text spells them out.
            Assert.Equal("Plik XML      : " + Valid + "\r\nSchema        : " + Schema + "\r\nNamespace     : urn:osoba\r\nPlik wynikowy : "
                + result + "\r\n\r\nPlik przetworzono poprawnie\r\n", File.ReadAllText(Path.Combine(dir, "wynik.log")));
        }

        [Fact]
        public void XmlvalidReplacesEarlierRunWithValidationErrors()
        {
            string result = Path.Combine(dir, "wynik.txt");
            Run("xmlvalid", Invalid, Schema, "urn:osoba", result);
            // After the second run the result still has two lines and the log names one input
            // file, so each run replaces the files instead of appending.
            Run("xmlvalid", Invalid, Schema, "urn:osoba", result);
            string[] lines = File.ReadAllLines(result);
            Assert.Equal(2, lines.Length);
            Assert.All(lines, line => Assert.StartsWith("BŁĄD: ", line));
            string log = File.ReadAllText(Path.Combine(dir, "wynik.log"));
            Assert.Equal(2, log.Split("Plik XML").Length);
            Assert.Contains(lines[1] + "\r\n", log);
            Assert.EndsWith("Podczas przetwarzania pliku wystąpiły błędy walidacji: 2\r\n", log);
        }

        [Fact]
        public void XmlvalidWritesException()
        {
            string result = Path.Combine(dir, "wynik.txt");
            Run("xmlvalid", Malformed(), Schema, "urn:osoba", result);
            string[] lines = File.ReadAllLines(result);
            Assert.StartsWith("BŁĄD: Unexpected end of file", lines[^1]);
            string log = File.ReadAllText(Path.Combine(dir, "wynik.log"));
            // Substring(6) strips the six-character "BŁĄD: " prefix, so the log must end with the
            // same message as the result.
            Assert.EndsWith("Podczas przetwarzania pliku wystąpił błąd:\r\n" + lines[^1].Substring(6) + "\r\n", log);
        }

        [Fact]
        public void XmlvalidKeepsLogApartFromLogNamedResult()
        {
            // When the result itself is named wynik.log, the log goes to wynik.log.log and leaves
            // the two error lines of the result intact.
            string result = Path.Combine(dir, "wynik.log");
            Run("xmlvalid", Invalid, Schema, "urn:osoba", result);
            Assert.Equal(2, File.ReadAllLines(result).Length);
            Assert.StartsWith("Plik XML", File.ReadAllText(result + ".log"));
        }
    }
}
