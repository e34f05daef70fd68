using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELID.Helpers
{
    public class ValueStrConvert
    {
        /// <summary>
        /// converts the value to a invariant double string
        /// that can be opened with NOTEPAD and NOT with Windows EXCEL
        /// </summary>
        public static string GetValueStrForCsv(double _value, string _decimalSeparatorToUse, string _listSeparator)
        {
            // The value is formatted with the current culture, so the decimal mark may be "." or
            // ",".
            string tempvalueString = _value.ToString();

            //double-calculations (e.g. mean) seem to shuffle the string a little:
            //"3.150000000000000000000000000" instead of "3.15"
            //this is not really a problem, so we ignore it.

            //these funtions convert the decimal-separator if necessary
            //EXCEL eati-it is problematic
            string[] valueString2 = null;
            string actualReturnVal = null;

            // The existing mark is swapped only when the text splits into exactly two parts;
            // otherwise the "," check and then the raw text apply. Example: "-22,5" with "." gives
            // "-22.5".
            if (tempvalueString.IndexOf(".") >= 0)
            {
                if (_decimalSeparatorToUse.CompareTo(".") == 0)
                    actualReturnVal = tempvalueString;
                else
                {
                    valueString2 = tempvalueString.Split('.');
                    if (valueString2 != null)
                    {
                        if (valueString2.Length == 2)
                        {
                            actualReturnVal = valueString2[0] + _decimalSeparatorToUse + valueString2[1];
                        }
                    }
                }
            }


            if (actualReturnVal == null)
            {
                if (tempvalueString.IndexOf(",") >= 0)
                {
                    //split the return value in case of a german double string "-22,5"
                    if (_decimalSeparatorToUse.CompareTo(",") == 0)
                        actualReturnVal = tempvalueString;
                    else
                    {
                        valueString2 = tempvalueString.Split(',');
                        if (valueString2 != null)
                        {
                            if (valueString2.Length == 2)
                            {
                                actualReturnVal = valueString2[0] + _decimalSeparatorToUse + valueString2[1];
                            }
                        }
                    }
                }
            }

            // Text without a decimal mark, such as "7" or "1E-05", passes through unchanged.
            // Either way the result is quoted if it holds the list separator: "3,15" with "," as
            // list separator becomes "\"3,15\"".
            if (actualReturnVal == null)
            {
                //its text = Countries
                return StringHelper.GetCsvFieldText(tempvalueString, _listSeparator);
            }
            else
            {
                //its value = may have different decimal sep.
                return StringHelper.GetCsvFieldText(actualReturnVal, _listSeparator);
            }
        }



    }
}
