/*
 * Copies objects and turns them into bytes, either with BinaryFormatter or by marshalling a
 * structure's memory, and reports the sizeof value of a type and the runtime type of boxed
 * numbers. Methods are static and share no state.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

namespace Peldenor.Sensor
{
    public class ObjectUtil
    {
        public static T Clone<T>(T obj)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            BinaryFormatter formm = new BinaryFormatter();

            // Deep copy by serializing to memory and reading back from position 0, so T and
            // everything it references must be serializable or Serialize throws.
            formm.Serialize(memoryStream, obj);
            memoryStream.Position = 0;

            obj = (T)formm.Deserialize(memoryStream);
            return obj;
        }

        public static byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static byte[] ToBytes<T>(T obj)
        {
            if (obj == null)
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // Only the ToString text of obj is serialized, not its fields, so the bytes hold a
                // serialized string.
                bf.Serialize(ms, obj.ToString());
                return ms.ToArray();
            }
        }

        public static byte[] ToByteArray(object value, int maxLength = 1024)
        {
            // Marshal.SizeOf needs value to be a structure with a defined layout; the buffer is
            // pinned so StructureToPtr can write into it, then released before truncation.
            byte[] buffer = new byte[Marshal.SizeOf(value)];
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, pinned.AddrOfPinnedObject(), false);
            pinned.Free();
            // The output is cut to maxLength bytes when the structure is larger; smaller
            // structures come back at full size.
            if(maxLength < buffer.Length)
            {
                byte[] buffer2 = new byte[maxLength];
                Array.Copy(buffer, buffer2, maxLength);
                return buffer2;
            }
            return buffer;
        }

        public static int GetLengthFromType(Type t)
        {
            // Builds a small method that runs the sizeof IL instruction for t and returns its byte
            // count, which is then halved before returning.
            DynamicMethod method = new DynamicMethod("GetManagedSizeImpl", typeof(uint), new Type[0], t, false);
            ILGenerator generator = method.GetILGenerator();
            generator.Emit(OpCodes.Sizeof, t);
            generator.Emit(OpCodes.Ret);
            return checked((int)((Func<uint>)method.CreateDelegate(typeof(Func<uint>)))()) / 2;
        }

        public static Type GetType(object obj)
        {
            // Tests run in order and match only the exact boxed type, so a char, sbyte, decimal,
            // string or null falls through to typeof(object).
            if (obj is ushort)
                return typeof(ushort);
            if (obj is uint)
                return typeof(uint);
            if (obj is ulong)
                return typeof(ulong);
            if (obj is short)
                return typeof(short);
            if (obj is int)
                return typeof(int);
            if (obj is long)
                return typeof(long);
            if (obj is float)
                return typeof(float);
            if (obj is double)
                return typeof(double);
            if (obj is byte)
                return typeof(byte);
            if (obj is byte[])
                return typeof(byte[]);
            return typeof(object);
        }
    }
}
