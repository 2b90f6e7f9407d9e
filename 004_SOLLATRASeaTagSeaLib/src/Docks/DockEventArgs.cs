/*
 * Event payloads for dock notifications: one carries an operation-state transition as its previous
 * and new values, the other carries a changed tag, each fixed at construction in readonly fields.
 */
using System;
using SOLLATRA.SeaTag.SeaLib.Tags;

namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    public class opStateChangedEventArgs : EventArgs
    {
        public readonly DockControl.OperationState oldState;
        public readonly DockControl.OperationState newState;

        public opStateChangedEventArgs(DockControl.OperationState _oldState, DockControl.OperationState _newState)
        {
            oldState = _oldState;
            newState = _newState;
        }
    }
    public class tagChangedEventArgs : EventArgs
    {
        public readonly Tag tag;
        /// <summary>
        /// The tag is stored as given, with no null check.
        /// </summary>
        public tagChangedEventArgs(Tag _tag)
        {
            tag = _tag;
        }
    }
}
