// Replacement for CommonLib.Control.DataCenter, the larger program's store of channels and configs.
using System;
using System.Collections.Generic;
using CommonLib.Channels;

namespace CommonLib.Control
{
    /// <summary>
    /// Keeps channels and configs by uuid. Every access locks, because network threads read it too.
    /// </summary>
    public class DataCenter
    {
        Dictionary<Guid, BaseUnit> m_dicChannel = new Dictionary<Guid, BaseUnit>();
        Dictionary<Guid, BaseConfig> m_dicConfig = new Dictionary<Guid, BaseConfig>();

        public void AddChannel(ref BaseUnit unit)
        {
            lock (this)
            {
                m_dicChannel[unit.Uuid] = unit;
            }
        }

        public void UpdateChannel(BaseUnit unit)
        {
            lock (this)
            {
                m_dicChannel[unit.Uuid] = unit;
            }
        }

        public void DeleteChannel(Guid uuid)
        {
            lock (this)
            {
                m_dicChannel.Remove(uuid);
            }
        }

        public void DeleteConfig(Guid uuid)
        {
            lock (this)
            {
                m_dicConfig.Remove(uuid);
            }
        }

        public void Clear()
        {
            lock (this)
            {
                m_dicChannel.Clear();
                m_dicConfig.Clear();
            }
        }

        /// <summary>
        /// Walks from the channel with this uuid up its parents and returns the first of the given
        /// type, the channel itself included; null when there is none.
        /// </summary>
        public BaseUnit FindParentChannel(Guid uuid, CHANNEL_TYPE nType)
        {
            lock (this)
            {
                BaseUnit unit;
                m_dicChannel.TryGetValue(uuid, out unit);
                while (unit != null)
                {
                    if (unit.m_nChannelType == nType)
                        return unit;

                    m_dicChannel.TryGetValue(unit.m_ParentUuid, out unit);
                }
            }
            return null;
        }
    }
}
