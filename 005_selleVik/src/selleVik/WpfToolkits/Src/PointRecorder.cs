using System.Collections.Generic;
using System.Windows;

namespace selleVik.WpfToolkits.Src
{
    /// <summary>
    /// This class is specifically designed to record instances of PointRecorder.
    /// </summary>
    public class PtRcCollection : System.Collections.ObjectModel.Collection<PointRecorder>
    {
        /// <summary>
        /// Finds the <see cref="PointRecorder"/> that represents a contact point by its device ID.
        /// </summary>
        /// <param name="dvid">Device ID.</param>
        /// <returns>A <see cref="PointRecorder"/> corresponding to a contact point.</returns>
        public PointRecorder GetByDvid(int dvid)
        {
            // Returns the first record with this device ID, or null when there is none.
            foreach (var pointRecorder in this)
            {
                if (pointRecorder.DeviceId == dvid)
                {
                    return pointRecorder;
                }
            }
            return null;
        }
        /// <summary>
        /// Does the collection contain a record of the contact point's device ID?
        /// </summary>
        /// <param name="dvid">The device ID of the contact point.</param>
        /// <returns></returns>
        public bool ContainDvid(int dvid)
        {
            foreach (var pointRecorder in this)
            {
                if (pointRecorder.DeviceId == dvid)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Remove record of contact point through device ID.
        /// </summary>
        /// <param name="dvid">Device ID of contact point.</param>
        public void RemoveByDvid(int dvid)
        {
            // Walks backwards so that RemoveAt does not shift indices that are still to be
            // checked. Every duplicate ID is removed.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].DeviceId == dvid)
                {
                    this.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Groups one primary contact with temporary contacts. EffectivePoints holds only device IDs.
    /// </summary>
    public class PointsPacket
    {
        public PointsPacket(int primaryid,Point pos)
        {
            PrimaryPoint = new PointRecorder(primaryid, pos);
            TempPoints = new List<PointRecorder>();
            EffectivePoints = new List<int>();
        }

        public PointRecorder PrimaryPoint { get; private set; }
        public List<PointRecorder> TempPoints { get; private set; }
        public List<int> EffectivePoints { get; set; }
        /// <summary>
        /// Number of contact points
        /// </summary>
        public int Count
        {
            get
            {
                // Counts the primary contact plus the effective IDs. Temporary points are not
                // counted. After Unpack this returns 1.
                return 1 + (EffectivePoints==null?0:EffectivePoints.Count);
            }
        }
        /// <summary>
        /// Is the contact point in the packet
        /// </summary>
        /// <param name="id">Contact point Device ID</param>
        /// <returns></returns>
        public bool IsInPacket(int id)
        {
            // Only the primary and temporary points are checked, not EffectivePoints. PrimaryPoint
            // is null after Unpack.
            if (PrimaryPoint .DeviceId== id)
            {
                return true;
            }
            foreach (var tr in TempPoints)
            {
                if (tr.DeviceId == id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Get the shortest distance to the location in the packet.
        /// </summary>
        /// <param name="posi">Compared location</param>
        /// <returns></returns>
        public double GetMinDistance(Point posi)
        {
            // Starting from the primary contact keeps the result defined even when there are no
            // temporary points.
            var dis = (PrimaryPoint.LastPosition - posi).Length;
            foreach (var tp in TempPoints)
            {
                dis = System.Math.Min(dis, (tp.LastPosition - posi).Length);
            }
            return dis;
        }
        /// <summary>
        /// Get the shortest distance to the location in the packet, ignore a contact point
        /// </summary>
        /// <param name="posi">Compared location</param>
        /// <param name="id">The  contact point the is ignored</param>
        /// <returns></returns>
        public double GetMinDistance(Point posi,int id)
        {
            var dis = (PrimaryPoint.LastPosition - posi).Length;
            foreach (var tp in TempPoints)
            {
                // The ignored ID applies only to temporary points. The primary contact is always
                // measured.
                if (tp.DeviceId == id) continue;
                dis = System.Math.Min(dis, (tp.LastPosition - posi).Length);

            }
            return dis;
        }
        /// <summary>
        /// Remove a contact point in the temporary point list.
        /// </summary>
        /// <param name="id">The contact point will be removed.</param>
        /// <returns>Is it successful to remove</returns>
        public bool RemoveTempPoint(int id)
        {
            // Only the first temporary point with this ID is removed.
            PointRecorder tr = null;
            foreach (var rc in TempPoints)
            {
                if (rc.DeviceId == id)
                {
                    tr = rc;
                    break;
                }
            }
            if (tr != null)
            {
                TempPoints.Remove(tr);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Add a contact point to the list of effective points.
        /// </summary>
        /// <param name="id">The ID of the point will be added to the list.</param>
        public void AddEffectivePoint(int id)
        {
            // Keeps the IDs unique so that Count is not inflated by repeated adds.
            if (!EffectivePoints.Contains(id))
            {
                EffectivePoints.Add(id);
            }
        }
        /// <summary>
        /// Release Ownership of the Contact Point.
        /// </summary>
        /// <remarks>It's critical to execute this function before disposing a packet.</remarks>
        public void Unpack()
        {
            // After this, TempPoints and EffectivePoints are null. Only Count can still be used
            // safely.
            PrimaryPoint = null;
            TempPoints.Clear();
            TempPoints = null;
            EffectivePoints.Clear();
            EffectivePoints = null;
        }
    }
}
