/*
 * Two encodings that pack an entity type and an instance number into one uint and unpack them
 * again. EntityID uses bit fields, while EntityIDHumanReadable uses decimal digits.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace GLib
{
    public class EntityID
    {
        public EntityID()
        {
        }

        public static uint CreateEntityID(uint type, uint instance)
        {
            // Type takes the top 8 bits and instance the low 24: type 3, instance 5 gives
            // 0x03000005.
            uint result = (type<<24) | instance;

            return result;
        }

        public static uint GetType(uint entityID)
        {
            uint result = (entityID & 0xFF000000)>>24;

            return result;
        }

        public static uint GetInstance(uint entityID)
        {
            uint result = entityID & 0x00FFFFFF;

            return result;
        }
    }

    public class EntityIDHumanReadable
    {
        public EntityIDHumanReadable()
        {
        }

        public static uint CreateEntityID(uint type, uint instance)
        {
            // Type 2, instance 7 gives 1002000007; decoding gives back the same pair only while
            // the instance stays below 1,000,000.
            uint result = 1000000000 + type * 1000000 + instance;

            return result;
        }

        public static uint GetType(uint entityID)
        {
            uint result = (entityID - 1000000000) / 1000000;
            return result;
        }

        public static uint GetInstance(uint entityID)
        {
            uint result = (entityID - 1000000000) % 1000000;
            return result;
        }
    }
}
