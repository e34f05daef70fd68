/*
 * Gives each compressed or list logging format a byte value taken from a DatasetFormats member, so
 * each DataFormats value converts to the same byte as its DatasetFormats counterpart.
 */
namespace TELIDProtocol
{
    public class TypesInfo
    {
        /// <summary>The compressed and list data formats, one dataset holding several samples</summary>
        public enum DataFormats : byte
        {
            Logging_Cur_CompressBand = DatasetFormats.Format_332RH_Compressed,
            Logging_Cur_CompressList = DatasetFormats.Format_332RHT_Compressed,
            Logging_Cur_List = DatasetFormats.Format_312_Compressed,
            Logging_LoadCell24bit = DatasetFormats.Format_343_Compressed,
            Logging_LoadCell24bit_CompressBand = DatasetFormats.Format_354VWC_Compressed,
            Logging_LoadCell24bit_CompressList = DatasetFormats.Format_354T_Compressed,
            Logging_LoadCell24bit_List = DatasetFormats.Format_354VWCT_Compressed
        }
    }
}
