/*
 * Wraps one open Word document, Excel workbook or PowerPoint presentation so that callers can
 * treat files from any product alike. FullName reads the file's name by reflection on whichever
 * object is set, and any exception from that read becomes null. IsAvailable and Equals build on
 * FullName, except that Excel workbooks are compared by reference. Every instance shares one hash
 * code, so hash-based collections fall back to Equals.
 */
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System;
using System.Reflection;

namespace Zallenia.CrossProduct
{
    public class OfficeFile : IEquatable<OfficeFile>
    {
        /// <summary>
        /// Each public constructor sets only one of these fields; the private parameterless
        /// constructor leaves all three null, and then RealObject is null.
        /// </summary>
        private Word.Document wordFile;
        private Excel.Workbook excelFile;
        private PowerPoint.Presentation ppFile;

        public OfficeFile(Word.Document file)
        {
            wordFile = file;
        }

        public OfficeFile(Excel.Workbook file)
        {
            excelFile = file;
        }

        public OfficeFile(PowerPoint.Presentation file)
        {
            ppFile = file;
        }

        OfficeFile() { }

        public object RealObject
        {
            get
            {
                object result = null;

                if (wordFile != null)
                {
                    result = wordFile;
                }
                else if (excelFile != null)
                {
                    result = excelFile;
                }
                else
                {
                    result = ppFile;
                }

                return result;
            }
        }

        /// <summary>
        /// Any exception yields null, including the one raised by calling GetType on a null
        /// RealObject.
        /// </summary>
        public string FullName()
        {
            string result = null;

            try
            {
                result = (string)RealObject.GetType().InvokeMember(
                    "FullName",
                    BindingFlags.GetProperty,
                    null,
                    RealObject,
                    new object[] { });
            }
            catch (Exception ex)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// True only when FullName returns a non-empty string, so a wrapper whose read throws
        /// counts as unavailable.
        /// </summary>
        public bool IsAvailable()
        {
            return !String.IsNullOrEmpty(FullName());
        }

        /// <summary>
        /// PowerPoint presentations, and wrappers with no file, return false.
        /// </summary>
        public bool IsComaptibilityMode()
        {
            if (wordFile != null)
            {
                // A document in the Word 97-2003 mode, as Excel8CompatibilityMode is for workbooks.
                return wordFile.CompatibilityMode == (int)Word.WdCompatibilityMode.wdWord2003;
            }
            else if (excelFile != null)
            {
                return excelFile.Excel8CompatibilityMode;
            }

            return false;
        }

        /// <summary>
        /// A constant hash keeps instances that Equals treats as equal hashing alike, at the cost
        /// of every instance landing in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public bool Equals(OfficeFile other)
        {
            // Two workbook wrappers compare equal when they wrap the same workbook.
            if ((excelFile != null) && (other.excelFile != null))
            {
                return excelFile == other.excelFile;
            }

            // Word, PowerPoint and mixed pairs compare FullName strings, so two wrappers whose
            // names both read as null compare equal.
            return FullName() == other.FullName();
        }
    }
}
