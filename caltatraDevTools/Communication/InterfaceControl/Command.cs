/*
 * A Command bundles a name, an optional byte payload and optional wait, error-handling and compare
 * settings; every shorter constructor chains to the five-argument one and passes null for whatever
 * it leaves out.
 */
using System;
using System.Collections.Generic;
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;

namespace caltatra.DevTools.Communication.InterfaceControl
{
    public class Command
    {
        public String Name;
        public List<byte> Bytes;

        public BaseWait Wait;
        public ErrorHandling Error;
        public Compare Compare;

        public Command(String _name, byte[] _toSend, BaseWait _waitInfo, ErrorHandling _errorInfo, Compare _compareInfo)
        {
            Name = _name;
            // Bytes stays null when no payload is given, and the UDP update helpers return without
            // change on a null list. A given array is copied into a new list, so later in-place
            // edits leave the caller's array untouched.
            if (_toSend != null)
            {
                Bytes = new List<byte>();
                Bytes.AddRange(_toSend);
            }
            
            Wait = _waitInfo;
            Error = _errorInfo;
            Compare = _compareInfo;
        }

        public Command(String _name, byte[] _toSend, BaseWait _waitInfo, ErrorHandling _errorInfo)
            : this(_name, _toSend, _waitInfo, _errorInfo, null)
        { }

        public Command(String _name, byte[] _toSend, BaseWait _waitInfo)
            : this(_name, _toSend, _waitInfo, null, null)
        { }

        public Command(String _name, byte[] _toSend)
            : this(_name, _toSend, null, null, null)
        { }

        public Command(String _name, BaseWait _waitInfo)
            : this(_name, null, _waitInfo, null, null)
        { }

        public Command(String _name)
            : this(_name, null, null, null, null)
        { }
    }
}
