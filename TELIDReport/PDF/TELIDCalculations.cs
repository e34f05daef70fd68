/*
 * Static helpers over a TELIDLogContents, whose Headers each carry a list of TELIDValue samples
 * stamped with a LogTime. GetValueList flattens headers into one sample list, filtered either by a
 * local-time window or by DataFormat. RemoveValuesFromLogContents trims the contents in place to a
 * time window, and GetNumberOfTotalValues counts entries. CalculateEquivalentTime sums an
 * exponential weighting of each sample's first value, and the A0, F0 and F93_3 wrappers fix its
 * reference value and defaults.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol;

namespace TELIDReport.PDF
{
    public static class TELIDCalculations
    {
        /// <summary>
        /// Collects samples from every header whose LogTime, converted to local time, lies between
        /// _start and _end inclusive. DataFormat is not checked here, unlike the other overload,
        /// and headers with null LoggedValues are skipped.
        /// </summary>
        public static List<TELIDValue> GetValueList(TELIDLogContents _contents, DateTime _start, DateTime _end)
        {
            List<TELIDValue> l_list = new List<TELIDValue>();

            if (_contents.Headers != null)
            {
                foreach (TELIDHeader l_header in _contents.Headers)
                {
                    if (l_header.LoggedValues != null)
                    {
                        foreach (TELIDValue l_val in l_header.LoggedValues)
                        {
                            if (l_val.LogTime.ToLocalTime().CompareTo(_start) >= 0)
                            {
                                if (l_val.LogTime.ToLocalTime().CompareTo(_end) <= 0)
                                {
                                    l_list.Add(l_val);
                                }
                            }
                        }
                    }
                }
            }

            return l_list;
        }

        /// <summary>
        /// Returns all samples, in header order, from headers whose DataFormat is at most 0xF0,
        /// with no time filter.
        /// </summary>
        public static List<TELIDValue> GetValueList(TELIDLogContents _contents)
        {
            List<TELIDValue> l_list = new List<TELIDValue>();

            if (_contents.Headers != null)
            {
                foreach (TELIDHeader l_header in _contents.Headers)
                {
                    if (l_header.DataFormat <= 0xF0)
                    {
                        if (l_header.LoggedValues != null)
                        {
                            foreach (TELIDValue l_val in l_header.LoggedValues)
                            {
                                l_list.Add(l_val);
                            }
                        }
                    }
                }
            }

            return l_list;
        }

        /// <summary>
        /// Trims _contents in place to the _start.._end window, comparing each LogTime in local
        /// time. The first loop works only on Headers[0]. It drops leading samples before _start
        /// and removes the header once it empties. It stops at a sample at or after _start, or at
        /// an empty header whose Time is after _start.
        /// </summary>
        public static void RemoveValuesFromLogContents(TELIDLogContents _contents, DateTime _start, DateTime _end)
        {
            bool l_startCut = false;
            bool l_endCut = false;

            //remove all values before recording start (Begin of Data Transfer)
            if (_contents.Headers != null)
            {
                while (_contents.Headers.Count > 0 && l_startCut == false)
                {
                    if (_contents.Headers[0].LoggedValues.Count > 0)
                    {
                        while (_contents.Headers[0].LoggedValues.Count > 0 && l_startCut == false)
                        {
                            if (_contents.Headers[0].LoggedValues[0].LogTime.ToLocalTime().CompareTo(_start) < 0)
                            {
                                _contents.Headers[0].LoggedValues.RemoveAt(0);
                            }
                            else
                            {
                                l_startCut = true;
                            }
                        }
                    }
                    else if ((_contents.Headers[0].Time.ToLocalTime().CompareTo(_start) > 0))
                    {
                        l_startCut = true;
                    }

                    // Reached when every sample of this header was before _start, or when the
                    // header was empty and not after _start.
                    if (l_startCut == false)
                    {
                        _contents.Headers.RemoveAt(0);
                    }
                }

                //remove all values after recording Stop (End of Data Transfer)
                for (int i = 0; i < _contents.Headers.Count; i++)
                {
                    // The second pass walks forward to the first sample later than _end. From
                    // there it removes that header's tail and every later header, and also this
                    // header if it is left empty.
                    if (_contents.Headers[i].LoggedValues.Count > 0)
                    {
                        for (int j = 0; j < _contents.Headers[i].LoggedValues.Count; j++)
                        {
                            if (_contents.Headers[i].LoggedValues[j].LogTime.ToLocalTime().CompareTo(_end) > 0)
                            {
                                l_endCut = true;
                            }

                            if (l_endCut == true)
                            {
                                // RemoveRange shrinks the list to j items, so the inner loop
                                // condition ends the loop right after the cut.
                                _contents.Headers[i].LoggedValues.RemoveRange(j, _contents.Headers[i].LoggedValues.Count - j);
                            }
                        }
                    }
                    else if (_contents.Headers[i].Time.ToLocalTime().CompareTo(_end) > 0)
                    {
                        // An empty header stamped after _end also starts the cut.
                        l_endCut = true;
                    }

                    if (l_endCut == true)
                    {
                        if (_contents.Headers.Count > (i + 1))
                        {
                            _contents.Headers.RemoveRange((i + 1), _contents.Headers.Count - i - 1);
                        }

                        // Example: with headers A, B, C and the first sample past _end at index 0
                        // of B, B is emptied, C is removed, then B is removed, leaving only A.
                        if (_contents.Headers[i].LoggedValues.Count == 0)
                        {
                            _contents.Headers.RemoveAt(i);
                        }
                    }
                }
            }

            return;
        }
        
        /// <summary>
        /// Finds the first index whose LogTime exactly equals _startTime and the first whose
        /// LogTime equals _endTime, without local-time conversion. The ref outputs are written only
        /// when both are found and true is returned; otherwise they keep their incoming values.
        /// </summary>
        private static bool GetStartStopIndex(DateTime _startTime, DateTime _endTime, List<TELIDValue> _list, ref int _startIndex, ref int _stopIndex)
        {
            int l_startIndex = 0;
            int l_stopIndex = 0;
            bool l_start = false;
            bool l_stop = false;

            //find recording start and stop indices
            for (int i = 0; i < _list.Count; i++)
            {
                if ((!l_start) && (_list[i].LogTime.CompareTo(_startTime) == 0))
                {
                    l_startIndex = i;
                    l_start = true;
                }

                if ((!l_stop) && (_list[i].LogTime.CompareTo(_endTime) == 0))
                {
                    l_stopIndex = i;
                    l_stop = true;
                }

                if (l_start && l_stop)
                {
                    break;
                }
            }
            
            if (l_start && l_stop)
            {
                _startIndex = l_startIndex;
                _stopIndex = l_stopIndex;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Counts one entry per logged sample, but a header with null or empty LoggedValues still
        /// counts as one. The result is therefore at least the header count; for example, headers
        /// with 3, 0 and 2 samples give 6.
        /// </summary>
        public static int GetNumberOfTotalValues(TELIDLogContents _contents)
        {
            int l_result = 0;

            if (_contents.Headers != null)
            {
                foreach (TELIDHeader l_header in _contents.Headers)
                {
                    if (l_header.LoggedValues != null)
                    {
                        if (l_header.LoggedValues.Count > 0)
                        {
                            foreach (TELIDValue l_val in l_header.LoggedValues)
                            {
                                l_result++;
                            }
                        }
                        else
                        {
                            l_result++;
                        }
                    }
                    else
                    {
                        l_result++;
                    }
                }
            }

            return l_result;
        }

        /// <summary>
        /// Sums 10^((v - _targetValue) / _z) over samples whose first value v lies within _minTemp
        /// to _maxTemp inclusive. It then multiplies the sum by the sample interval in minutes and
        /// rounds to three decimals.
        /// </summary>
        public static double CalculateEquivalentTime(List<TELIDValue> _list, double _z, double _targetValue, double _minTemp, double _maxTemp)
        {
            double l_result = 0;
            // The interval comes only from the first two samples, so the log is treated as evenly
            // spaced. With fewer than two samples the interval is 0, and so is the result.
            double l_logInterval = (_list.Count > 1) ? (_list[1].LogTime - _list[0].LogTime).TotalMinutes : 0.0;

            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].Values[0].value >= _minTemp && _list[i].Values[0].value <= _maxTemp)
                {
                    // Example: z 10 and target 121.1, with samples 121.1 and 111.1 one minute
                    // apart, give 1 + 0.1 = 1.1, times 1 minute = 1.1.
                    l_result += Math.Pow(10.0, (_list[i].Values[0].value - _targetValue) / _z);
                }
            }

            l_result *= l_logInterval;

            return Math.Round(l_result, 3);
        }

        /// <summary>
        /// Default z 10, reference 80.0 and lower limit 0.0, which leaves out samples below zero;
        /// there is no upper limit.
        /// </summary>
        public static double CalculateA0(List<TELIDValue> _list)
        {
            return CalculateEquivalentTime(_list, 10.0, 80.0, 0.0, double.MaxValue);
        }

        /// <summary>
        /// Same reference 80.0, with z and lower limit chosen by the caller and still no upper
        /// limit.
        /// </summary>
        public static double CalculateA0(List<TELIDValue> _list, double _z, double _minTemp)
        {
            return CalculateEquivalentTime(_list, _z, 80.0, _minTemp, double.MaxValue);
        }

        /// <summary>
        /// Reference 121.1 with z 10 and lower limit 0.0.
        /// </summary>
        public static double CalculateF0(List<TELIDValue> _list)
        {
            return CalculateEquivalentTime(_list, 10.0, 121.1, 0.0, double.MaxValue);
        }

        public static double CalculateF0(List<TELIDValue> _list, double _z, double _minTemp)
        {
            return CalculateEquivalentTime(_list, _z, 121.1, _minTemp, double.MaxValue);
        }

        /// <summary>
        /// Reference 93.3 with z 10 and lower limit 0.0; the overload below takes z and the lower
        /// limit from the caller.
        /// </summary>
        public static double CalculateF93_3(List<TELIDValue> _list)
        {
            return CalculateEquivalentTime(_list, 10.0, 93.3, 0.0, double.MaxValue);
        }

        public static double CalculateF93_3(List<TELIDValue> _list, double _z, double _minTemp)
        {
            return CalculateEquivalentTime(_list, _z, 93.3, _minTemp, double.MaxValue);
        }
    }
}
