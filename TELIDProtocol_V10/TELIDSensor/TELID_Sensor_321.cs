/*
 * Abstract base for sensor parameter sets: each subclass carries a SensorType and must supply
 * byte, CSV and text forms.
 */
namespace TELIDProtocol.TELIDSensor
{
    public abstract class Base_TELID_Parameters
    {
        #region Variables
        public int SensorType;
        #endregion

        #region Functions

        #region Abstract
        public abstract byte[] ToArray();
        public abstract string toCSVString();
        public abstract override string ToString();
        #endregion
        #endregion
    }
}
