using System;
using System.Text;


namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    /// <summary>
    /// The class to parse the received SeaTag command
    /// </summary>
    public class Parser
    {
        #region Field
        // parser status
        enum State { UNSYNC, CMD, CKSUM, EOL };
        /// <summary>
        /// States advance by +1 in the order UNSYNC, CMD, CKSUM, EOL, so the order of the enum
        /// values drives the parser.
        /// </summary>
        State state; // parse state
        byte[] cmdBuf;

        /// <summary>
        /// bi counts every byte of the frame; cmdEnd marks where the checksummed text ends.
        /// </summary>
        int bi;  // store buffer cursor
        int cmdEnd; // start check sum position
        byte[] cksumBuf;
        int cki = 0; // chksum buf cursor


        char[] FieldDelimiters = {',' };
        #endregion

        #region Method

        /// <summary> 
        /// Initialize the parser and internal variables
        /// </summary> 
        public Parser()
        {
            cmdBuf = new byte[Protocol.MAXLEN];
            cksumBuf = new byte[Protocol.MAXCHKSUM_FIELDLEN];

            Reset();
        }

        /// <summary> 
        /// Change the state to unsynchronized and set everything to 0
        /// </summary> 
        public void Reset()
        {
            state = State.UNSYNC;
            bi = 0;
            cmdEnd = 0;
            cki = 0;
        }


        /// <summary>
        /// Parse the boot loader response frame
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="commandHandler"></param>
        /// <returns></returns>
        public bool ParseBoot(byte[] buf, Action<ProtocolCmd> commandHandler)
        {
            bool cksumError = false;

            foreach (byte b in buf)
            {
                // Every '#' starts a new frame. If a frame was still open, the result is reported
                // as an error but parsing continues.
                if (b == Protocol.STARTBOOT)
                {
                    if (state != State.UNSYNC)
                    {
                        cksumError = true;
                    }
                    Reset();
                    state = state + 1;
                    cmdBuf[bi] = b;
                    cmdEnd = cmdEnd + 1;
                    bi++;
                }
                else
                {
                    switch (state)
                    /* State machine behavior */
                    {
                        case State.CMD:
                            // The first CR or LF ends the text, and the next one moves the state
                            // to EOL. So a boot frame needs two end-of-line bytes, as with CR LF.
                            if (b == Protocol.EOL[0] || b == Protocol.EOL[1])
                            {
                                state = state + 1;
                            }
                            else
                            {
                                // bi is not advanced here but after the switch, so this write and
                                // the increment stay paired.
                                cmdBuf[bi] = b; cmdEnd = cmdEnd + 1;
                            }
                            break;
                        case State.CKSUM:
                            if (b == Protocol.EOL[0] || b == Protocol.EOL[1])
                            {
                                state = state + 1;
                            }
                            else
                            {
                                cksumBuf[cki++] = b;
                            }
                            break;
                        default:
                            break;
                    }
                    bi++;
                    // check for buffer overrun and checksum overrun.
                    if (bi >= Protocol.MAXLEN || cki >= Protocol.MAXCHKSUM_FIELDLEN)
                    {
                        Reset();
                        cksumError = true;
                    }

                    if (state == State.EOL)
                    {
                        string strBuf = Encoding.ASCII.GetString(cmdBuf, 0, cmdEnd);

                        // Invoke command callback only if the checksum matches
                        if (!cksumError && commandHandler != null)
                        {
                            string[] tokens = strBuf.Split(FieldDelimiters);
                            // The text before the first comma becomes the command; for example
                            // "#ACK" gives "ACK".
                            tokens[0] = tokens[0].Trim(new char[] { Protocol.STARTBOOT });
                            string data = tokens[0];
                            if(tokens.Length > 5)
                            {
                                for(int i = 4; i < tokens.Length; i++)
                                {
                                    data = data + ',' + tokens[i];
                                }
                            }
                            ProtocolCmd cmd = new ProtocolCmd(tokens[0], data);
                            commandHandler(cmd);
                        }

                        // reset
                        Reset();
                    }
                }
            }

            return cksumError;
        }


        /// <summary>
        /// Parse the command frame
        /// </summary>
        /// <param name="buf">Rx byte array</param>
        /// <returns></returns>
        public bool Parse(string addr, byte[] buf, Action<ProtocolCmd> commandHandler)
        {
            bool cksumError = false;

            foreach (byte b in buf)
            {
                // A '$' always resets the state, so a '$' inside data ends the current frame.
                if (b == (byte)Protocol.START)
                {
                    if (state != State.UNSYNC)
                    {
                        cksumError = true;
                    }
                    Reset();
                    state = state + 1;
                    cmdBuf[bi] = b;
                    bi++;
                }
                else
                {
                    switch (state)
                    /* State machine behavior */
                    {
                        case State.CMD:
                            if (b == Protocol.CHKSUM_START)
                            {
                                state = state + 1;
                                // cmdEnd is the position of '*', so the CRC covers '$' through the
                                // last comma, which matches Protocol.CheckSum.
                                cmdEnd = bi;
                            }
                            else
                            {
                                cmdBuf[bi] = b;
                            }
                            break;
                        case State.CKSUM:
                            if (b == Protocol.EOL[0] || b == Protocol.EOL[1])
                            {
                                state = state + 1;
                            }
                            else
                            {
                                cksumBuf[cki++] = b;
                            }
                            break;
                        default:
                            break;
                    }
                    bi++;
                    // check for buffer overrun
                    if (bi >= Protocol.MAXLEN || cki >= Protocol.MAXCHKSUM_FIELDLEN)
                    {
                        Reset();
                        cksumError = true;
                    }

                    if (state == State.EOL)
                    {
                        string strBuf = Encoding.ASCII.GetString(cmdBuf, 0, cmdEnd);
                        // An error in this frame drops only this frame; the result still reports it.
                        bool frameError = false;

                        // A frame without '*' never reaches CKSUM and so is never completed; cki
                        // being 0 here means '*' was immediately followed by the end of the line.
                        if (cki > 0)
                            // if checksum field is present, check sum
                        {
                            try
                            {
                                // A value that does not fit in a ushort is a bad checksum too.
                                if (Communication.Checksum.crc16(cmdBuf, (uint)cmdEnd) != ushort.Parse(Encoding.ASCII.GetString(cksumBuf, 0, cki)))
                                {
                                    frameError = true;
                                }
                            }
                            catch (FormatException)
                            {
                                frameError = true;
                            }
                            catch (OverflowException)
                            {
                                frameError = true;
                            }
                        }
                        cksumError |= frameError;

                        // Invoke command callback only if the checksum matches
                        if (!frameError && commandHandler != null)
                        {
                            string[] tokens = strBuf.Split(FieldDelimiters);
                            // dest, src, cmd and the data field are needed
                            if (tokens.Length < 4)
                            {
                                cksumError = true;
                                Reset();
                                continue;
                            }
                            tokens[0] = tokens[0].Trim(new char[] { Protocol.START });
                            // The tokens are dest, src, cmd and then data. With six or more tokens
                            // the data field joins tokens 3 onward back with commas. With exactly
                            // five tokens only token 3 is kept.
                            string data = tokens[3];
                            if (tokens.Length > 5)
                            {
                                for (int i = 4; i < tokens.Length; i++)
                                {
                                    data = data + ',' + tokens[i];
                                }
                            }
                            ProtocolCmd cmd = new ProtocolCmd(tokens[0], tokens[1], tokens[2], data);
                            // invoke callback only if destination is for us or broadcast
                            if (tokens[0] == addr || tokens[0] == Protocol.ADR_BROADCAST)
                            {
                                commandHandler(cmd);
                            }
                        }

                        // reset
                        Reset();
                    }
                }
            }

            return cksumError;
        }


        /// <summary>
        /// Parse what a ZDOCK's SerialNet radio module passes on. The module's own text around
        /// each tag frame (as "ATDU" and the length around outgoing ones) is skipped, since a frame
        /// starts only at '$'; the frames are then checked as in Parse.
        /// </summary>
        public bool ParseSerialNet(string addr, byte[] buf, Action<ProtocolCmd> commandHandler)
        {
            return Parse(addr, buf, commandHandler);
        }
        #endregion
    }
}
