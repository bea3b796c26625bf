using System;
using selnovia.common.gps;
using selnovia.common.repository;
using selnovia.common.util;


namespace selnovia.gps
{
    public partial class DemoGPSReader : IGPSReader, Runnable
    {
        private const int STARTING_SPEED = 0;
        /// <summary>
        /// Speeds are integers in km/h, and filterSpeedForNextPacket clamps to this range after
        /// applying the speed level and the acceleration limits.
        /// </summary>
        private const int MIN_DRIVE_SPEED = 3; // 5 km/h
        private const int MAX_DRIVE_SPEED = 330; //120 km/h
        private const int MAX_ACCELERATION = 5; //m/s^2
        private const int MAX_DECCELERATION = 5; //m/s^2
        /// <summary>
        /// Minimum interval in milliseconds between generated packets.
        /// </summary>
        private const int PERIOD = 100; //100 msec
        /// <summary>
        /// Static, so every instance shares one speed level; 200 doubles the route's recommended
        /// speed before clamping.
        /// </summary>
        public static int s_demoSpeedLevel = 200; // In percentage (default value 200%)

        private IRepository m_repository;
        private TopologyUtil m_topoUtil;

        private bool m_hadRoute;
        private bool m_hasActiveRoute;
        private bool m_hasCreatedFirstPacket;

        private int m_packetCount;
        /// <summary>
        /// -1 marks that no packet has been created yet; createNewPacket or modifyStateOfPrevPacket
        /// then takes the current time as the base so the first time delta is 0.
        /// </summary>
        private long m_packetCreationTime = -1;
        private int m_lastSpeed = -1;
        private int m_lastLinkID;
        private bool m_onDestination;
        /// <summary>
        /// Remaining distance to the destination after the last packet, used to resume partway
        /// along the same link.
        /// </summary>
        private int m_lastDistToDest = -1;

        private GPSPacket m_lastGpsPacket = new GPSPacket();
        private Link m_currWorkLink = new Link();
        private Link m_nextWorkLink = new Link();
        private Segment m_workSegment = new Segment();

        public DemoGPSReader(IRepository repository, TopologyUtil topoUtil)
        {
            m_repository = repository;
            m_topoUtil = topoUtil;

            this.m_lastGpsPacket.m_time = 0;
            // Presumably matches the value getType returns; the packet keeps it across resets only
            // if reset leaves m_source alone.
            this.m_lastGpsPacket.m_source = 3;
        }

        public virtual int getPacketCount()
        {
            return this.packetCreateIfNeedFillIfGiven(null);
        }

        public virtual int getGPSData(GPSPacket packet)
        {
            return this.packetCreateIfNeedFillIfGiven(packet);
        }

        /// <summary>
        /// Shared by both getters: polling the count alone also advances the simulation once PERIOD
        /// has elapsed, so packets are produced only while someone polls.
        /// </summary>
        private int packetCreateIfNeedFillIfGiven(GPSPacket packet)
        {
            long now = (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            if (now - this.m_packetCreationTime >= PERIOD)
            {
                this.generateGPS(now);
            }

            // If the caller gives us a GpsPacket we will fill it with the current data with respect
            // to the last GPS packet
            if (null != packet)
            {
                // On any status other than 1 only the status is copied, so the caller keeps its
                // previous position fields.
                if (this.m_lastGpsPacket.m_status != 1)
                {
                    packet.m_status = this.m_lastGpsPacket.m_status;
                }
                else
                {
                    packet.fillData(this.m_lastGpsPacket);
                }
            }

            return this.m_packetCount;
        }

        private void generateGPS(long timeStamp)
        {
            // No route has ever been initialised: report status 5 and hold the count at 0 so no
            // new packet is signalled.
            if (!this.m_hadRoute)
            {
                this.m_lastGpsPacket.m_status = 5;
                this.m_packetCount = 0;
                return;
            }

            // After cancelRoute the car stands still at the last position, with speed 0, while
            // time keeps advancing.
            if (!this.m_hasActiveRoute)
            {
                this.updateStandingLastPacket(timeStamp);
                return;
            }

            if (!this.m_hasCreatedFirstPacket)
            {
                this.createFirstPacket(timeStamp);
                return;
            }

            // Once the destination is reached the position freezes but packets keep coming, so
            // consumers still see updates.
            if (this.m_onDestination)
            {
                this.updateStandingLastPacket(timeStamp);
                return;
            }

            this.createGpsPacketByTimeStamp(timeStamp); // create the GPSPacket within the GPS class            
        }


        /// <returns>true - if has a valid route. </returns>
        public virtual bool initRoute()
        {
            // Cleared first so that a failed lookup leaves the reader inactive rather than
            // continuing the old route.
            this.m_hasActiveRoute = false;
            this.m_hasCreatedFirstPacket = false;

            int originLink = this.m_repository.getOriginLinkID();
            int originLinkPos = this.m_repository.getOriginLinkPosition();

            // A link ID of 0 means no origin; a negative position is treated as invalid.
            if (originLink != 0 && originLinkPos >= 0)
            {
                this.m_hadRoute = true;
                this.m_hasActiveRoute = true;
                this.createFirstPacket(System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            }

            // There is no route or there was some error
            if (!this.m_hasActiveRoute)
            {
                // Status 6 signals a route problem while keeping the previous position.
                this.modifyStateOfPrevPacket(System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, 6);
            }

            return this.m_hasActiveRoute;
        }

        public virtual void cancelRoute()
        {
            this.m_hasActiveRoute = false;
            this.m_hasCreatedFirstPacket = false;
        }

        public virtual int getSpeedFactor()
        {
            return s_demoSpeedLevel;
        }

        public virtual void setSpeedFactor(int newPrecentage)
        {
            s_demoSpeedLevel = newPrecentage;
        }


        private void createFirstPacket(long timeStamp)
        {
            // Stays false unless a packet with status 1 is built below; otherwise generateGPS
            // retries on the next period.
            this.m_hasCreatedFirstPacket = false; // we need to find it

            int originLink = this.m_repository.getOriginLinkID();

            // This may be null because we did not send it properly
            int retVal = this.m_repository.fillLink(originLink, this.m_currWorkLink);
            if (retVal == 1)
            {
                this.createNewPacket(STARTING_SPEED, originLink, this.m_repository.getOriginLinkPosition(), timeStamp, false);
                if (1 == this.m_lastGpsPacket.m_status) // the original link ID is ok
                {
                    this.m_hasCreatedFirstPacket = true;
                }
            }


            if (!this.m_hasCreatedFirstPacket)
            {
                this.modifyStateOfPrevPacket(System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, 6);
            }
        }

        /// <summary>
        /// Advances along the route by the distance driven at the last speed since the previous
        /// packet: it walks whole links while the remainder still fits, then places the packet
        /// inside the link where it stops.
        /// </summary>
        private void createGpsPacketByTimeStamp(long timeStamp)
        {
            int prevLinkID = 0;
            int currLinkID = this.m_lastLinkID;

            // This may be null because we did not send it properly
            int fillLinkRetVal = this.m_repository.fillLink(currLinkID, this.m_currWorkLink);
            if (fillLinkRetVal != 1)
            {
                this.modifyStateOfPrevPacket(timeStamp, 6);
                return;
            }
            // This that is the time delta that passed since last packet
            int deltaTimeInMilli = (int)(timeStamp - this.m_packetCreationTime);

            // Now I check how much we need to validate ourself
            int totalDist = deltaTimeInMilli * this.m_lastSpeed / 1000;
            int totalDistCheck = 0;
            int linksDist = 0;
            int recommendedSpeed = -1;

            int calculatedRecommendedSpeed = -1;
            int recommendedSpeedForNextPacket = -1;

            int newLinkShouldCalcDistFromThisDistToDest = this.m_lastDistToDest; // the distance to target that on each step we use as a starter point

            int dist1 = -1;
            int time1 = -1;

            int newLinkNextLink = this.m_currWorkLink.m_nextLink;
            // -3 is only a sentinel meaning no next link was loaded; it ends the loop before its
            // first pass.
            int retVal = -3;
            if (newLinkNextLink != 0)
            {
                retVal = this.m_repository.fillLink(newLinkNextLink, this.m_nextWorkLink); // first iteration retVal !=1 if the first linkid is not found!!!
            }
            // Stops on a missing next link, when the next link would overshoot, or when the
            // destination link is reached.
            while (retVal == 1 && totalDistCheck + linksDist <= totalDist && !this.m_repository.isDestinationLink(currLinkID))
            {

                // Adds the length of the link consumed on the previous pass; the first pass adds
                // 0.
                totalDistCheck += linksDist;

                dist1 = this.m_currWorkLink.m_distanceToDestination - this.m_nextWorkLink.m_distanceToDestination;
                time1 = this.m_currWorkLink.m_timeToDestination - this.m_nextWorkLink.m_timeToDestination;

                // to avoid devide-by-zero DE6377
                if (time1 <= 0)
                {
                    time1 = 1;
                }

                // Integer division; the highest value over the links passed becomes the target
                // speed.
                calculatedRecommendedSpeed = dist1/time1; // In this version the recommended speed is calculated on the fly.

                if (calculatedRecommendedSpeed > recommendedSpeed)
                {
                    recommendedSpeed = calculatedRecommendedSpeed;
                }

                // The first link is measured from the last packet's remaining distance, so only
                // the rest of a partly driven link counts.
                linksDist = newLinkShouldCalcDistFromThisDistToDest - this.m_nextWorkLink.m_distanceToDestination;

                prevLinkID = currLinkID;
                currLinkID = newLinkNextLink;

                // Copies into the current work object instead of swapping references, so the two
                // Link buffers stay separate and reusable.
                this.m_nextWorkLink.copyTo(this.m_currWorkLink);

                // Validating that we have a valid next-link - overlaps the fill by the while condition, but we need to exit while incase the "retVal" is good 
                // but we have no next link - we change the data (and redundant after DE908)
                newLinkNextLink = this.m_currWorkLink.m_nextLink;

                if (newLinkNextLink != 0)
                {
                    retVal = this.m_repository.fillLink(newLinkNextLink, this.m_nextWorkLink); 
                }
                else
                {
                    // leaving while loop due to valid data but no data on next-link
                    retVal = -3;
                }

                // Later links are measured from their own start.
                newLinkShouldCalcDistFromThisDistToDest = this.m_currWorkLink.m_distanceToDestination;
            } //end while

            // After the while we are on the link that we need to fill in from its beginning
            int runningDist = -1;

            if (totalDistCheck + linksDist > totalDist)
            {
                recommendedSpeedForNextPacket = this.filterSpeedForNextPacket(recommendedSpeed, deltaTimeInMilli);

                if (prevLinkID == this.m_lastLinkID) // If the previous packet is on the same link, it should start calculate half way
                {
                    if (this.m_repository.fillLink(prevLinkID, this.m_currWorkLink) == 1)
                    {
                        // Offset from the link start: the distance driven plus the link's full
                        // remaining distance minus where the last packet was. For example 20 + 500
                        // - 450 = 70.
                        int deltaDist = totalDist + this.m_currWorkLink.m_distanceToDestination - this.m_lastDistToDest;

                        this.createNewPacket(recommendedSpeedForNextPacket, prevLinkID, deltaDist, timeStamp, false);
                    }
                    else
                    {
                        this.modifyStateOfPrevPacket(timeStamp, 6);
                    }
                }
                else
                {
                    this.createNewPacket(recommendedSpeedForNextPacket, prevLinkID, totalDist - totalDistCheck, timeStamp, false);
                }

            }
            else // The moving passes the current link for sure
            {

                totalDistCheck += linksDist;

                if (this.m_repository.isDestinationLink(currLinkID))
                {
                    dist1 = this.m_currWorkLink.m_distanceToDestination; // should be 0
                    time1 = this.m_currWorkLink.m_timeToDestination;
                    // to avoid divide-by-zero DE6377
                    if (time1 <= 0)
                    {
                        time1 = 1;
                    }

                    calculatedRecommendedSpeed = dist1/time1;
                    if (calculatedRecommendedSpeed > recommendedSpeed)
                    {
                        recommendedSpeed = calculatedRecommendedSpeed;
                    }

                    if (currLinkID == this.m_lastLinkID) // If the previous packet is on the same link, it should start calculate half way
                    {
                        // On the link where the last packet stood, only its remaining distance is
                        // left to cover.
                        runningDist = this.m_lastDistToDest;

                        if (totalDistCheck + runningDist <= totalDist) // if we need to stop on destination
                        {
                            // Target speed 0 is still floored by MIN_DRIVE_SPEED, and the packet
                            // is flagged as the destination, which freezes later updates.
                            recommendedSpeedForNextPacket = this.filterSpeedForNextPacket(0, deltaTimeInMilli);
                            this.createNewPacket(recommendedSpeedForNextPacket, currLinkID, dist1,
                                    timeStamp, true);
                        }
                        else
                        {
                            recommendedSpeedForNextPacket = this.filterSpeedForNextPacket(recommendedSpeed,
                                    deltaTimeInMilli);

                            // if the packet is on the same link as the last then we take "half-way" - we should use currLink and then the distance to destination 
                            //  - previous packet distance to destination. However if lastPacket was not there this will fail!
                            int deltaDist =  totalDist + this.m_currWorkLink.m_distanceToDestination
                                    - this.m_lastDistToDest;

                            this.createNewPacket(recommendedSpeedForNextPacket, currLinkID, deltaDist,
                                    timeStamp, false);

                        }
                    }
                    else
                    {
                        runningDist = dist1; // equals 0
                        if (totalDistCheck + runningDist <= totalDist) // if we need to stop on destination
                        {
                            recommendedSpeedForNextPacket = this.filterSpeedForNextPacket(0, deltaTimeInMilli);
                            this.createNewPacket(recommendedSpeedForNextPacket, currLinkID, dist1,
                                    timeStamp, true);
                        }
                        else
                        {
                            recommendedSpeedForNextPacket = this.filterSpeedForNextPacket(recommendedSpeed,
                                    deltaTimeInMilli);

                            this.createNewPacket(recommendedSpeedForNextPacket, currLinkID, totalDist
                                    - totalDistCheck, timeStamp, false);
                        }
                    }
                }
                else
                // we are not on link but we couldn't reach the dest
                {
                    // The loop ended neither by overshooting nor at the destination, for example
                    // because the next link is missing, so report status 6.
                    this.modifyStateOfPrevPacket(timeStamp, 6);
                }
            }
        }

        /// <summary>
        /// Places a packet deltaDist along the link's polyline. Direction follows the sign of
        /// linkID: positive walks the points forward, negative walks them backward.
        /// </summary>
        private void createNewPacket(int speed, int linkID, int deltaDist, long timeStamp, bool isDestination)
        {
            bool someErrorHappened = false;

            if (this.m_repository.fillLink(linkID, this.m_currWorkLink) != 1)
            {
                this.modifyStateOfPrevPacket(timeStamp, 6);
                someErrorHappened = true;
            }

            if (this.m_repository.fillSegment(linkID, this.m_workSegment) != 1)
            {
                this.modifyStateOfPrevPacket(timeStamp, 6);
                someErrorHappened = true;
            }

            // Keeps -1 if the lookup throws; that is an error, which ends this packet below.
            int index = -1;

            // Trying to find where after the deltaDist 
            try
            {
                index = GeomUtils.distanceOnPolyline(this.m_workSegment.m_xPoints, this.m_workSegment.m_yPoints, this.m_workSegment.m_nPoints, deltaDist, linkID > 0);
            }
            catch (Exception) // for some reason catch by npe does not work properly
            {
                this.modifyStateOfPrevPacket(timeStamp, 0);   
                someErrorHappened = true;
            }

            // A missing segment, or one with fewer than two points, gives no pair of points for
            // the heading: the previous packet is kept with the error status.
            if (!someErrorHappened && this.m_workSegment.m_nPoints < 2)
            {
                this.modifyStateOfPrevPacket(timeStamp, 0);
                someErrorHappened = true;
            }

            if (someErrorHappened)
            {
                return;
            }

            // The heading comes from the point before the found index, in the direction of travel.
            int addr1 = (linkID > 0) ? (index - 1) : (index + 1);

            int addr2 = index;
            // Make sure that the indexes are not 0 or n-1
            if (addr1 < 0 || addr1 >= this.m_workSegment.m_nPoints || addr2 < 0 || addr2 >= this.m_workSegment.m_nPoints)
            {
                // Fallback: the final pair of points in the direction of travel, so the heading
                // matches the link's end.
                addr1 = (linkID > 0) ? (this.m_workSegment.m_nPoints - 2) : 1;
                addr2 = (linkID > 0) ? (this.m_workSegment.m_nPoints - 1) : 0;
            }

            int x1 = this.m_workSegment.m_xPoints[addr1];
            int y1 = this.m_workSegment.m_yPoints[addr1];

            int x2 = this.m_workSegment.m_xPoints[addr2];
            int y2 = this.m_workSegment.m_yPoints[addr2];

            int[] pivPos = new int[2];
            int[] posInLink = null;

            try
            {
                posInLink = TopologyUtil.getPositionFromLinkDistance(this.m_workSegment, linkID > 0, deltaDist);
            } 
            catch (Exception) 
            {
                 this.modifyStateOfPrevPacket(timeStamp, 0);
                 someErrorHappened = true;
            }

            if (posInLink == null)
            {
                this.modifyStateOfPrevPacket(timeStamp, 0);
                someErrorHappened = true;
            }
            else
            {
                try
                {
                    this.m_topoUtil.projectMetersToGeo(posInLink[0], posInLink[1], pivPos);
                } 
                catch (Exception) 
                {
                     this.modifyStateOfPrevPacket(timeStamp, 0);
                     someErrorHappened = true;
                }
            }

            // On any error the previous packet is kept, with the new status already set by
            // modifyStateOfPrevPacket.
            if (!someErrorHappened)
            {
                int prevDeltaTime = this.m_lastGpsPacket.m_time;

                // clear the last packet and allocate a new for the demo
                this.m_lastGpsPacket.reset();

                this.m_lastGpsPacket.m_status = 1;
                this.m_lastGpsPacket.m_numberOfSatellites = 9; // Just for demo always 9
                // The packet velocity is in tenths, so 40 becomes 400.
                this.m_lastGpsPacket.m_velocity = speed * 10; // kmph to dkmph
                this.m_lastSpeed = speed; // Saving last speed in kmph (not previous packet speed...)
                this.m_lastLinkID = linkID;
                // Remaining distance after this packet, for example 500 - 70 = 430; the next step
                // resumes from here.
                this.m_lastDistToDest = this.m_currWorkLink.m_distanceToDestination - deltaDist;
                this.m_lastGpsPacket.m_heading = GeomUtils.calculateAzimuth(x1, y1, x2, y2);

                this.m_lastGpsPacket.m_lat = pivPos[0];
                this.m_lastGpsPacket.m_lon = pivPos[1];
                this.m_onDestination = isDestination;
                
                if (this.m_packetCreationTime == -1)
                {
                    this.m_packetCreationTime = timeStamp;
                }

                // m_time accumulates elapsed milliseconds since the first packet, not wall-clock
                // time.
                this.m_lastGpsPacket.m_time = prevDeltaTime + (int)(timeStamp - this.m_packetCreationTime);
                this.m_lastGpsPacket.m_creationTime = timeStamp;

                this.m_packetCreationTime = timeStamp;
                this.m_packetCount++;
            }
        }

        private void updateStandingLastPacket(long timeStamp)
        {
            this.m_lastGpsPacket.m_status = 1;
            this.m_lastSpeed = 0;
            this.m_lastGpsPacket.m_velocity = 0;
            this.m_lastGpsPacket.m_time  += (int)(timeStamp - this.m_packetCreationTime);
            this.m_lastGpsPacket.m_creationTime = timeStamp;
            this.m_packetCreationTime = timeStamp;
            this.m_packetCount++;
        }


        /// <summary>
        /// Keeps the last position but changes the status and advances time and count, so callers
        /// still see a new packet. Any state other than 6 maps to 0.
        /// </summary>
        private void modifyStateOfPrevPacket(long timeStamp, int newState)
        {
            switch (newState)
			{
				case 0:
					this.m_lastGpsPacket.m_status = 0;
					break;
				case 6:
					this.m_lastGpsPacket.m_status = 6;
					break;
				default :
					this.m_lastGpsPacket.m_status = 0;
					break;
			}

            if (this.m_packetCreationTime == -1)
            {
                this.m_packetCreationTime = timeStamp;
            }

            this.m_lastGpsPacket.m_time += (int)(timeStamp - this.m_packetCreationTime);
            this.m_lastGpsPacket.m_creationTime = timeStamp;

            this.m_packetCreationTime = timeStamp;
            this.m_packetCount++;
        }

        private int filterSpeedForNextPacket(int speed, int deltaTime)
        {
            // Limits are proportional to the elapsed time but at least 1, since 100 ms gives
            // 5*100/1000 = 0 after integer division, while 1000 ms allows 5.
            int deltaDecceleration = Math.Max(1, (MAX_DECCELERATION * deltaTime)/1000); // In dKm/h
            int deltaAcceleration = Math.Max(1, (MAX_ACCELERATION * deltaTime)/1000); // In dKm/h

            // Applies the percentage; for example 60 at 200% gives 120.
            int retVal = (speed * s_demoSpeedLevel)/100;
            if (retVal > (this.m_lastSpeed + deltaAcceleration)) // Trim to accelaration
            {
                retVal = this.m_lastSpeed + deltaAcceleration;
            }

            if (retVal < (this.m_lastSpeed - deltaDecceleration)) // Trim to decceleration
            {
                retVal = this.m_lastSpeed - deltaDecceleration;
            }

            // The minimum wins over the deceleration limit, so the speed never drops below 3, even
            // on the way to the destination.
            if (retVal < MIN_DRIVE_SPEED) // min speed 5 km/h
            {
                retVal = MIN_DRIVE_SPEED;
            }
            else
            {
                if (retVal > MAX_DRIVE_SPEED)
                {
                    retVal = MAX_DRIVE_SPEED;
                }
            }

            return retVal;
        }


        public virtual void run() 
        {
            //do nothing
        }

        public virtual void start(int threadPriority)
        {
            //do nothing
        }

        public virtual void stop()
        {
            //do nothing

        }

        public virtual void destroy()
        {
            //do nothing
        }

        public virtual int getType()
        {
            return 3;
        }

        public virtual int getStatus()
        {
            return 1;
        }

        public virtual void suspend(bool suspend)
        {
        }
    }
}
