namespace TELIDProtocol
{
    /// <summary>
    /// Defines the temperature measurement units.
    /// </summary>
    public enum TemperatureUnits
    {
        /// <summary>
        /// Degrees Celsius [°C]
        /// </summary>
        GradCelsius = 0,

        /// <summary>
        /// Degrees Fahrenheit [°F]
        /// </summary>
        GradFahrenheit = 1,

        /// <summary>
        /// Kelvin [K]
        /// </summary>
        Kelvin = 2,

        /// <summary>
        /// Degrees Rankine [°Ra]
        /// </summary>
        GradRankine = 3,
    }
}
