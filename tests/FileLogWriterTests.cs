/*
 * Checks where FileLogWriter writes its day files and that writes to the same day append. Each
 * test gets its own temporary root named with a GUID and runs under the ko-KR culture; Dispose
 * restores the culture and deletes the root. LogFile builds the expected path from the root,
 * "logs", the child folder, then "\Error_", the date and ".txt"; the kind "Err:or" shows up in the
 * name without its colon.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DrariVik.EldaVel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The expected paths are built as FileLogWriter builds them, with "\": on Windows these are
    /// folders, under Mono a backslash is part of a file name.
    /// </summary>
    public class FileLogWriterTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "FileLogWriterTests-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly FileLogWriter _writer;

        public FileLogWriterTests()
        {
            Directory.CreateDirectory(_root);
            // Under ko-KR the tests expect the date part as yyyy-MM-dd; setting the culture before
            // each test keeps that expectation independent of the machine's own culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
            _writer = new FileLogWriter(Path.Combine(_root, "logs"));
            _writer.ChildFolder = "Log";
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Directory.Delete(_root, true);
        }

        private string LogFile(string folder, string date = null)
        {
            // The date defaults to today's yyyy-MM-dd; DirectoryInfo resolves the combined folder
            // to a full path before the file name is added.
            return new DirectoryInfo(Path.Combine(_root, "logs") + folder).FullName + @"\Error_" + (date ?? DateTime.Now.ToString("yyyy-MM-dd")) + ".txt";
        }

        [Fact]
        public void LogWriteAppendsToTheDayFileInTheChildFolder()
        {
            _writer.CreateDateTimeFolder = false;

            _writer.LogWrite("Err:or", "first\r\n");
            _writer.LogWrite("Err:or", "second\r\n");

            // Two writes give one file holding both texts, in order.
            Assert.Equal("first\r\nsecond\r\n", File.ReadAllText(LogFile(@"\Log")));

            // The slashes of a short date such as 12/14/2026 stay out of the path.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            _writer.LogWrite("Err:or", "third\r\n");
            // Under en-US the expected file name uses the short date with its separators removed,
            // for example 1/5/2026 becomes 152026.
            Assert.Equal("third\r\n", File.ReadAllText(LogFile(@"\Log", DateTime.Now.ToString("Mdyyyy"))));
        }

        [Fact]
        public void EveryDayPutsTheFileUnderADateFolder()
        {
            _writer.CreateDateTimeFolder = true;
            _writer.DateTimeFolderType = DateTimeFolderTypeEnum.EveryDay;

            _writer.LogWrite("Err:or", "dated");

            // EveryDay adds a yyyyMMdd folder below the child folder, for example Log\20260105.
            Assert.Equal("dated", File.ReadAllText(LogFile(@"\Log\" + DateTime.Now.ToString("yyyyMMdd"))));
        }

        [Fact]
        public void AnEmptyChildFolderThrows()
        {
            // The setter itself throws, and the exception must be exactly System.Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => _writer.ChildFolder = "");
        }
    }
}
