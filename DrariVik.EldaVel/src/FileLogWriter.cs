/*
 * Appends text to log files in a tree made of a base folder, a child folder (default "Log") and,
 * optionally, a folder named after the current day, month or year. LogWrite cleans the file name,
 * builds the folder path, and appends the message to a .txt file whose name ends with the current
 * short date. The DefaultFolder and ChildFolder setters create their folders when assigned, but
 * the constructors create nothing. Errors while writing the file are swallowed.
 */
using System.IO;
using System;
using System.Text;

namespace DrariVik.EldaVel
{
    public class FileLogWriter
    {
        private DirectoryInfo _defaultFolder;
        /// <summary>
        /// True by default, so logs go into a date folder unless this is turned off.
        /// </summary>
        private bool _createDateTimeFolder = true;
        private String _childFolder = "Log";
        private DateTimeFolderTypeEnum _dateTimeFolderType;

        /// <summary>
        /// The folder is stored as given and is not created here.
        /// </summary>
        public FileLogWriter(string DefaultFolder)
        {
            _defaultFolder = new DirectoryInfo(DefaultFolder);
        }
        public FileLogWriter(DirectoryInfo DefaultFolder)
        {
            _defaultFolder = DefaultFolder;
        }

        public DirectoryInfo DefaultFolder
        {
            get
            {
                return _defaultFolder;
            }
            set
            {
                // Null is rejected. A missing folder is created before the new value is stored, so
                // a failed Create leaves the old folder in place.
                if (value == null)
                {
                    throw new Exception("FileLogWriter의 기본 경로는 null 이 되어서는 안됩니다.");
                }
                else
                {
                    //1. 폴더가 존재하는지 체크 (없으면 생성) 
                    try
                    {
                        if (!value.Exists)
                            value.Create();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    _defaultFolder = value;
                }
            }
        }
        public bool CreateDateTimeFolder
        {
            get
            {
                return _createDateTimeFolder;
            }
            set
            {
                _createDateTimeFolder = value;
            }
        }
        public string ChildFolder
        {
            get
            {
                return _childFolder;
            }
            set
            {
                // The child folder is created under the current default folder. Example:
                // DefaultFolder "C:\Logs" and value "UDP" create "C:\Logs\UDP". The name is joined
                // with a backslash and is not cleaned.
                if (value == null || value.Length == 0)
                {
                    throw new Exception("ChildFolder의 기본 경로는 null이거나 길이가 0이 되어서는 안됩니다.");
                }
                else
                {
                    try
                    {
                        DirectoryInfo folder = new DirectoryInfo(_defaultFolder.FullName + @"\" + value);
                        if (!folder.Exists)
                            folder.Create();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    _childFolder = value;
                }
            }
        }
        public DateTimeFolderTypeEnum DateTimeFolderType
        {
            get
            {
                return _dateTimeFolderType;
            }
            set
            {
                _dateTimeFolderType = value;
            }
        }

        /// <summary>
        /// Formats the current time as yyyyMMdd, yyyyMM or yyyy, according to the folder type.
        /// DirectoryInfo.Create also creates any missing parents, so the base and child folders
        /// appear here too.
        /// </summary>
        private DirectoryInfo MakeDateTimeFolder(DirectoryInfo ParentDirectory)
        {
            string strDateFolder = string.Empty;
            switch (_dateTimeFolderType)
            {
                case DateTimeFolderTypeEnum.EveryDay:
                    strDateFolder = DateTime.Now.ToString("yyyyMMdd");
                    break;
                case DateTimeFolderTypeEnum.EveryMonth:
                    strDateFolder = DateTime.Now.ToString("yyyyMM");
                    break;
                case DateTimeFolderTypeEnum.EveryYear:
                    strDateFolder = DateTime.Now.ToString("yyyy");
                    break;
                default:
                    // Any other folder type gives an empty name, so the returned folder is the
                    // parent path with a trailing backslash.
                    strDateFolder = "";
                    break;
            }
            DirectoryInfo subFolder = new DirectoryInfo(ParentDirectory + @"\"
                + strDateFolder);
            if (!subFolder.Exists)
                subFolder.Create();

            return subFolder;
        }
        /// <summary>
        /// Strips \ / : ? " &lt; &gt; and | from the name; other characters, such as *, are kept.
        /// Example: "a/b:c" becomes "abc".
        /// </summary>
        private string GetFixedFileName(string FileName)
        {
            string[] delString = { @"\", @"/", ":", "?", "\"", "<", ">", "|" };
            StringBuilder sb = new StringBuilder(FileName);
            foreach (string tmpStr in delString)
            {
                sb.Replace(tmpStr, "");
            }
            return sb.ToString();
        }
        public void LogWrite(string FileName, string Message)
        {
            //파일명 정리 
            FileName = GetFixedFileName(FileName);

            //2. 날짜별 폴더 생성 여부를 체크 하여 폴더 생성 
            DirectoryInfo subFolder = new DirectoryInfo(_defaultFolder + @"\" + _childFolder);
            if (_createDateTimeFolder)
            {
                subFolder = MakeDateTimeFolder(subFolder);
            }

            //3.자식폴더 하위에 파일을 생성하여 로그파일에 메시지 추가 
            FileInfo logFile = new FileInfo(subFolder.FullName + @"\"
                                                        + FileName + "_"
                                                        + GetFixedFileName(DateTime.Now.ToShortDateString())
                                                        + ".txt");
            StreamWriter sw = null;
            // Failures while opening or writing the file are swallowed. Folder creation above is
            // outside this try, and its errors still reach the caller.
            try
            {
                sw = logFile.AppendText();
                sw.Write(Message);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                sw = null;
            }

        }
    }
}
