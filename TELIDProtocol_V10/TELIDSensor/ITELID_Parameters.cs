using System;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Provides a TELIDSensor parameter class structure.
    /// </summary>
    public interface ITELID_Parameters
    {
        /// <summary>
        /// Gets the TELIDSensor parameter type.
        /// </summary>
        int SensorType { get; }

        /// <summary>
        /// Gets the TELIDSensor sample time.
        /// </summary>
        TimeSpan SampleTime { get; }

        /// <summary>
        /// Gets the TELIDSensor parameters as a byte array.
        /// </summary>        
        byte[] ToArray();

        /// <summary>
        /// Gets the TELIDSensor parameters as string
        /// </summary>        
        /// <param name="_listSeparator">Defines a different list separator, otherwise system list separator will be taken.</param>
        string ToCSVString(string _listSeparator);

        /// <summary>
        /// Gets the TELIDSensor parameters as a readable string.
        /// </summary>
        string ToString();
    }
}
