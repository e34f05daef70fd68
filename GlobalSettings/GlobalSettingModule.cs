namespace GlobalSettings
{
    /// <summary>
    /// Each sorting comes as an _up/_down pair; NONE stands outside the pairs.
    /// </summary>
    public enum Sortings     // OverviewList - choose Tags - sorting choice
    {
        SN_up, SN_down, LastSaved_up, LastSaved_down, TELIDType_up, TELIDType_down,
        NONE
    }
    public enum LV_Sortings     // Listview LoggingView - sorting choice
    {
        StartTime_up, StartTime_down, SaveTime_up, SaveTime_down, NumOfSamples_up, NumOfSamples_down
    }

} // namespace - GlobalSettings
