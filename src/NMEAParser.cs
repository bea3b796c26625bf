using System;
using selnovia.common.gps;
using selnovia.common.repository;
using selnovia.common.util;

namespace selnovia.gps
{
    public partial class NMEAParser
    {
        private const int NP_MAX_CHAN = 36;
        private const sbyte NP_STATE_SOM = 0;
        private const sbyte NP_STATE_CMD = 1;
        private const sbyte NP_STATE_DATA = 2;
        private const short NP_MAX_CMD_LEN = 8;
        private const short NP_MAX_DATA_LEN = 256;

        public NPSatInfo[] m_GSVSatInfo;
        public int m_wGSVTotalNumSatsInView; // max 64 in GPS

        private sbyte m_state;

        private char[] m_command = new char[NP_MAX_CMD_LEN];
        private short m_cmdLength;
        private char[] m_data = new char[NP_MAX_DATA_LEN];
        private short m_dataLength;

        private int m_packetCount;

        private GPSPacket m_workPacket = new GPSPacket();
        private GPSPacket m_readyPacket = new GPSPacket();
        private object m_packetSynch = new object();

        public NMEAParser()
        {
            this.m_state = NP_STATE_SOM;
            this.m_workPacket.reset();
            this.m_readyPacket.reset();
            this.m_GSVSatInfo = new NPSatInfo[NP_MAX_CHAN];

            for (int i = 0; i < this.m_GSVSatInfo.Length; i++ )
            {
                this.m_GSVSatInfo[i] = new NPSatInfo();
            }
        }

        /// <summary>
        /// State machine: '$' starts a sentence, characters up to ',' or '*' form the command, then
        /// data runs until '*' or '\r'. After either it waits for the next '$', so one buffer may
        /// hold several sentences.
        /// </summary>
        public virtual void parseNMEA(sbyte[] dataArray, int length)
        {
            for (int i = 0; i < length; i++)
            {
                sbyte currentData = dataArray[i];
                switch (this.m_state)
                {
                    case NP_STATE_SOM:
                        if (currentData == '$')
                        {
                            // Lengths reset only here; the command buffer is not cleared, so a
                            // short command keeps stale characters past m_cmdLength.
                            this.m_cmdLength = 0;
                            this.m_dataLength = 0;
                            this.m_state = NP_STATE_CMD;
                        }
                        break;
                    case NP_STATE_CMD:
                        if (currentData == ',' || currentData == '*')
                        {
                            this.m_state = NP_STATE_DATA;
                        }
                        else
                        {
                            this.m_command[this.m_cmdLength++] = (char)currentData;
                            // An overlong command or data field drops the whole sentence and waits
                            // for the next '$'.
                            if (this.m_cmdLength >= NP_MAX_CMD_LEN)
                            {
                                this.m_state = NP_STATE_SOM;
                            }
                        }
                        break;
                    case NP_STATE_DATA:
                        if (currentData == '*')
                        {
                            // The data ends at '*', so the checksum characters after it are
                            // skipped until the next '$'.
                            this.processCommand();
                            this.m_state = NP_STATE_SOM;
                        }
                        else if (currentData == '\r')
                        {
                            this.processCommand();
                            this.m_state = NP_STATE_SOM;
                            break;
                        }
                        else
                        {
                            this.m_data[this.m_dataLength++] = (char)currentData;
                            if (this.m_dataLength >= NP_MAX_DATA_LEN)
                            {
                                this.m_state = NP_STATE_SOM;
                            }
                        }
                        break;
                    default:
                        this.m_state = NP_STATE_SOM;
                        break;
                }
            }
        }

        public virtual void processCommand()
        {
            // Matches only the GP talker; commands are compared by their first five characters.
            if ('G' == this.m_command[0] && 'P' == this.m_command[1])
            {
                if ('G' == this.m_command[2] && 'G' == this.m_command[3] && 'A' == this.m_command[4])
                {
                    this.processGPGGA(); // store relevant info
                }
                else if ('R' == this.m_command[2] && 'M' == this.m_command[3] && 'C' == this.m_command[4])
                {
                    // Only RMC publishes a packet, so GGA and GSA values must come earlier in the
                    // same cycle to be included.
                    this.processGPRMC(); // store temp packet
                    this.setReadyPacket(); // overwrite the ready packet with the temp packet
                }
                else if ('G' == this.m_command[2] && 'S' == this.m_command[3] && 'V' == this.m_command[4])
                {
                    // we don't use GSV data for simulator (only 2d location is required)
                }
                else if ('G' == this.m_command[2] && 'S' == this.m_command[3] && 'A' == this.m_command[4])
                {
                    this.processGPGSA();  // store relevant info
                }
            }
        }

        public virtual void processGPRMC()
        {
            int index;

            // position - time
            if ((index = this.getFieldIndex(0)) != -1)
            {
                // hhmmss with 3 decimal places as an integer; for example 123519.500 gives
                // 123519500, which is 45319 s and 500 ms, stored as 45319500.
                int val = this.parseValueAsInt(index, 3);
                int hh = val / 10000000;
                int time = hh * 3600;
                val -= hh * 10000000;
                int mm = val / 100000;
                time += mm * 60;
                val -= mm * 100000;
                int ss = val / 1000;
                time += ss;
                val -= ss * 1000;

                // we convert to millisec for order to
                // withstand 0.1sec time differentiation on same cmd
                this.m_workPacket.m_time = time * 1000 + val;
            }

            // position - status
            index = this.getFieldIndex(1);
            if (-1 != index && this.m_data[index] == 'A')
            {
                this.m_workPacket.m_status = 1;
            }
            else
            {
                // Any status other than 'A', or a missing status field, is treated as no fix.
                this.m_workPacket.m_status = 2;
            }

            // position - latitude
            if ((index = this.getFieldIndex(2)) != -1)
            {
                this.m_workPacket.m_lat = this.parseLatLon(index);
            }
            index = this.getFieldIndex(3);
            if (index != -1 && this.m_data[index] == 'S')
            {
                this.m_workPacket.m_lat = -this.m_workPacket.m_lat;
            }

            // position - longitude
            if ((index = this.getFieldIndex(4)) != -1)
            {
                this.m_workPacket.m_lon = this.parseLatLon(index);
            }
            index = this.getFieldIndex(5);
            if (index != -1 && this.m_data[index] == 'W')
            {
                this.m_workPacket.m_lon = -this.m_workPacket.m_lon;
            }

            // velocity
            // it is given in knots so we need to chage to dkm for our needs
            if ((index = this.getFieldIndex(6)) != -1)
            {
                // Four decimals; times 185/36/10000 is about 0.0514, so 10.0 knots (100000) gives
                // 51, i.e. 5.1 km/h in tenths.
                int knots = this.parseValueAsInt(index, 4);
                knots *= 185;
                knots /= 36;
                this.m_workPacket.m_velocity = knots / 10000;
            }

            // heading
            if ((index = this.getFieldIndex(7)) != -1)
            {
                this.m_workPacket.m_heading = this.parseValueAsInt(index, 0);
            }

        }

        public virtual void processGPGGA()
        {
            int index;

            // number of satellites
            if ((index = this.getFieldIndex(6)) != -1)
            {
                this.m_workPacket.m_numberOfSatellites = this.parseValueAsInt(index, 0);
            }

            // altitude
            if ((index = this.getFieldIndex(8)) != -1)
            {
                this.m_workPacket.m_altitude = this.parseValueAsInt(index, 0);
            }
        }

        public virtual void processGPGSA()
        {
            int index;

            // PDOP
            if ((index = this.getFieldIndex(15)) != -1)
            {
                int val = this.parseValueAsInt(index, 0);
                // Values above 10000 are read as a separate accuracy code: HDOP becomes -1 and
                // accuracy gets the excess.
                this.m_workPacket.m_HDOP = val > 10000 ? -1 : val;
                // First, subtract 10000 from the value to realize if the log scale measure was actually used
                // Then, we dont care about anything below 1000 so we cut it
                // overall we get ranges of 0-1000
                if (val > 10000)
                {
                    this.m_workPacket.m_posAccuracy = val - 10000;
                }
            }
        }

        /// <summary>
        /// ddmm.mmmm to degrees times 10^6: minutes times 100/60 turn into millionths of a degree.
        /// For example 5123.0000 gives 51383333.
        /// </summary>
        private int parseLatLon(int i)
        {
            int coordinate = this.parseValueAsInt(i, 4);
            int degrees = (coordinate / 1000000) * 1000000;
            int minutes = (coordinate - degrees) * 100;
            return degrees + (minutes / 60);
        }

        ///
        ///  this function parses the encoded values and return as integers
        ///  encodedVal        ==    field number in NMEA command being processed
        ///                          (each field is separated by comma ',')
        ///  precision         ==    decimal precision
        ///
        public virtual int parseValueAsInt(int index, int precision)
        {
            return TextUtil.parseValueAsInt(this.m_data, this.m_dataLength, index, precision);
        }

        ///
        ///  get field index in m_data by number of comma(',') as it contains infos by fields
        ///

        public virtual int getFieldIndex(int fieldNum)
        {
            if (this.m_data == null)
            {
                return -1;
            }

            int index = 0;
            int count = 0;

            // Walks past fieldNum commas within the data; m_data past m_dataLength holds older
            // sentences.
            while (count != fieldNum && index < this.m_dataLength)
            {
                if (this.m_data[index] == ',')
                {
                    count++;
                }

                index++;

                // In case we got to the end of the string and didn't find an index - let's return -1
                // This can happen incase we request a field index that is no longer presnet 
                // example: trying to see if we have the sixth index where only 2 exist.
                // This situation would only cause a spurious error message
                if (this.m_dataLength < 1)
                {
                    return -1;
                }
            }

            // check if it is no data: the field is missing or empty
            if (index >= this.m_dataLength || this.m_data[index] == ',' || this.m_data[index] == '*')
            {
                return -1;
            }

            return index;
        }

        private void setReadyPacket()
        {
            // The lock guards the ready packet and the count against getGPSData running on another
            // thread; the work packet is used only by the parser.
            lock (this.m_packetSynch)
            {
                this.m_readyPacket.fillData(this.m_workPacket);
                this.m_readyPacket.m_creationTime = (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                this.m_packetCount++;
            }
            // Clearing after publishing means each RMC starts from empty fields, so GGA and GSA
            // data apply only to the next RMC.
            this.m_workPacket.reset();
        }

        public virtual int getGPSData(GPSPacket packet)
        {
            int totalCount;
            lock (this.m_packetSynch)
            {
                packet.fillData(this.m_readyPacket);
                totalCount = this.m_packetCount;
            }
            return totalCount;
        }

        public virtual int getPacketCount()
        {
            // Read without the lock, so it may trail a concurrent setReadyPacket by one.
            return this.m_packetCount;
        }
    }
}
