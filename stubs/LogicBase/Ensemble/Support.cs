// Stand-in for the workflow engine's SDK: true/false rule steps and sequential GUIDs.
using System;
using LogicBase.Core.Data;

namespace LogicBase.Core
{
    /// <summary>A true/false rule; as a step it takes the path "True" or "False".</summary>
    public abstract class AbstractRuleComponent : AbstractMultiPathProcessComponent
    {
        public abstract bool Evaluate(IData data);

        public override string Run(IData data)
        {
            return Evaluate(data) ? "True" : "False";
        }

        public override string[] GetConnectionPaths()
        {
            return new[] { "True", "False" };
        }
    }
}

namespace LogicBase.Framework.Utilities
{
    public static class GuidUtil
    {
        private static readonly object sync = new object();
        private static long last;

        /// <summary>A GUID whose first 64 bits grow with time, so later GUIDs sort after earlier ones.</summary>
        public static Guid SequentialGuid()
        {
            long value;
            lock (sync)
            {
                last = value = Math.Max(DateTime.UtcNow.Ticks, last + 1);
            }
            byte[] tail = new byte[8];
            Array.Copy(Guid.NewGuid().ToByteArray(), 8, tail, 0, 8);
            return new Guid((int)(value >> 32), (short)(value >> 16), (short)value, tail);
        }
    }
}
