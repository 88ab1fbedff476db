using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Welderix.Util
{
	public class GameFormatter : IFormatter
    {
        #region Public Interface
        private bool _reportTypes = false;
        /// <summary>
        /// Use this for debugging serialization - it will write debug messages
        /// to the Unity console log for any unknown (i.e. not
        /// registered) types
        /// </summary>
        public bool ReportTypes
        {
            get { return _reportTypes; }
            set { _reportTypes = value; }
        }

        /// <summary>
        /// This is useful for calculating the memory footprint
        /// of a give data blob
        /// </summary>
        public ushort ObjetCount
        {
            get { return _count; }
        }

        /// <summary>
        /// Constructor with a StreamingContext
        /// </summary>
        /// <param name="sc">Streaming context of serialization</param>
        public GameFormatter(StreamingContext sc)
        {
            _context = sc;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public GameFormatter()
        {
            _context = new StreamingContext(StreamingContextStates.Other);
        }

        /// <summary>
        /// Serializes an object, or graph of connected objects,
        /// to the given stream.
        /// </summary>
        /// <param name="stream">The stream to serialize the object graph 
        /// to.</param>
        /// <param name="graph">The object to serialize.</param>
        public virtual void Serialize(Stream stream, object graph)
        {
            _stream = stream;

            if (_stream == null)
            {
                throw (new ArgumentNullException("stream"));
            }
            if (graph == null)
            {
                throw (new ArgumentNullException("graph"));
            }
            if (_stream.CanWrite == false)
            {
                throw (new ArgumentException("Cannot write to stream", "stream"));
            }

            //now do this serialization loop
            _count = 0;
            _objectTable.Clear();

            _serializeObjectManager = new SerializationObjectManager(_context);

            WriteUInt16(_count);

            Schedule(graph);
            //get objects to serializable from the work queue
            while (_workQueue.Count > 0)
            {
                object obj = _workQueue.Dequeue();
                _count++;
                WriteObject(obj.GetType(), obj, _objectTable[obj]);
            }

            long pos = stream.Position;
            stream.Position = 0;
            WriteUInt16(_count);
            stream.Position = pos;

            _serializeObjectManager.RaiseOnSerializedEvent();
        }
        #endregion

        #region Serialization Implementation
        /// <summary>
        /// Called when an object is scheduled to be serialized
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>Unique object ID for the object scheduled</returns>
        protected ushort Schedule(object obj)
        {
            if (_objectTable.ContainsKey(obj) == false)
            {
                ushort id = (ushort)(_objectTable.Count + 1);

                _objectTable.Add(obj, id);
                _workQueue.Enqueue(obj);
                _serializeObjectManager.RegisterObject(obj);

                return (id);
            }
            else
            {
                return (_objectTable[obj]);
            }
        }

        /// <summary>
        /// Gets the type code for a given type
        /// </summary>
        /// <param name="type">Type to get the code for</param>
        /// <returns>Type code</returns>
        protected virtual byte GetTypeCode(Type type)
        {
            return ((byte)Type.GetTypeCode(type));
        }

        /// <summary>
        /// Writes an object to the File System
        /// </summary>
        /// <param name="type">Type of the object to save</param>
        /// <param name="graph">Object to save</param>
        /// <param name="id">Unique object ID of the object</param>
        protected void WriteObject(Type type, object graph, ushort id)
        {
            byte tcode = GetTypeCode(type);
            WriteByte(tcode);
            if (tcode == (byte)TypeCode.Object)
            {
                WriteUInt16(id);
                ISerializationSurrogate surrogate = null;
                if (_selector != null)
                {
                    ISurrogateSelector newSelector = null;
                    surrogate = _selector.GetSurrogate(type, _context, out newSelector);
                }
                if (surrogate != null)
                {
                    WriteData(surrogate, type, graph);
                }
                else if (type.IsSerializable)
                {
                    //serlializable or iSerializable
                    Type interfaceType = type.GetInterface("ISerializable");
                    if (interfaceType != null)
                    {
                        WriteData(null, type, graph);
                    }
                    else if (type.IsArray)
                    {
                        WriteArray(type, graph);
                    }
                    else
                    {
                        WriteClass(type, graph);
                    }
                }
                else
                {
                    throw (new SerializationException("Cannot serialize type " + type.ToString()));
                }
            }
            else
            {
                WriteBuiltInType(tcode, graph);
            }
        }

        /// <summary>
        /// Uses the serialization info found on an Object to write
        /// the data onto the File System
        /// </summary>
        /// <param name="surrogate">Serialization surrogate</param>
        /// <param name="type">Type of the object to save</param>
        /// <param name="graph">Object to save</param>
        protected void WriteData(ISerializationSurrogate surrogate, Type type, object graph)
        {
            WriteRunTimeType(type);

            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());

            if (surrogate != null)
            {
                surrogate.GetObjectData(graph, info, _context);
            }
            else
            {
                ((ISerializable)graph).GetObjectData(info, _context);
            }

            #region write serialized data
            WriteInt32(info.MemberCount);

            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                //write the name of the member
                WriteString(enumerator.Name);
                byte tcode = GetTypeCode(enumerator.ObjectType);
                WriteByte(enumerator.Value == null ? (byte)TypeCode.Empty : tcode);

                if (tcode == (byte)TypeCode.Object)
                {
                    if (enumerator.Value != null)
                    {
                        ushort id = Schedule(enumerator.Value);
                        WriteUInt16(id);
                    }
                }
                else if (enumerator.Value != null)
                {
                    WriteBuiltInType(tcode, enumerator.Value);
                } 
            }
            #endregion
        }

        /// <summary>
        /// Writes a class object to the File System, but only its serializable members
        /// </summary>
        /// <param name="type">Type of the object to save</param>
        /// <param name="graph">Object to save</param>
        protected void WriteClass(Type type, object graph)
        {
            WriteRunTimeType(type);
            MemberInfo[] mi = FormatterServices.GetSerializableMembers(type, _context);
            object[] objs = FormatterServices.GetObjectData(graph, mi);

            #region write serializable object info
            foreach (object obj in objs)
            {
                if (obj != null)
                {
                    byte tcode = GetTypeCode(obj.GetType());
                    WriteByte(tcode);

                    if (tcode == (byte)TypeCode.Object)
                    {
                        if (graph != null)
                        {
                            ushort id = Schedule(obj);
                            WriteUInt16(id);
                        }
                        else
                        {
                            WriteUInt16(0);
                        }
                    }
                    else
                    {
                        WriteBuiltInType(tcode, obj);
                    }
                }
                else
                {
                    WriteByte((byte)TypeCode.Empty);
                }
            }
            #endregion
        }

        /// <summary>
        /// Writes an array object to the File System
        /// </summary>
        /// <param name="type">Type of the array to save</param>
        /// <param name="graph">Array to save</param>
        protected void WriteArray(Type type, object graph)
        {
            WriteRunTimeType(type);
            Array arr = (Array)graph;
            WriteInt32(arr.Rank);
            //one dimensional array
            if (arr.Rank == 1)
            {
                WriteInt32(arr.Length);
                Type elementType = type.GetElementType();
                byte tcode = GetTypeCode(elementType);
                //for each item in the array
                for (int i = 0; i < arr.Length; i++)
                {
                    object element = arr.GetValue(i);
                    if (tcode == (byte)TypeCode.Object)
                    {
                        if (elementType.IsValueType || elementType.IsSealed)
                        {
                            ushort id = element == null ? (ushort)0 : Schedule(element);
                            WriteUInt16(id);
                        }
                        else
                        {
                            if (element == null)
                            {
                                WriteByte((byte)TypeCode.Empty);
                            }
                            else
                            {
                                byte ttcode = GetTypeCode(element.GetType());
                                WriteByte(ttcode);
                                if (ttcode == (byte)TypeCode.Object)
                                {
                                    ushort id = Schedule(element);
                                    WriteUInt16(id);
                                }
                                else
                                {
                                    WriteBuiltInType(ttcode, element);
                                }
                            }
                        }
                    }
                    else
                    {
                        WriteBuiltInType(tcode, element);
                    }
                }
            }
            //multi-dimensional arrays
            else
            {
                for (int i = 0; i < arr.Rank; i++)
                {
                    WriteInt32(arr.GetUpperBound(i) + 1);
                }

                Type elementType = type.GetElementType();
                byte tcode = GetTypeCode(elementType);
                int rank = arr.Rank;
                int[] pos = new int[rank];

                for (int i = 0; i < rank; i++)
                {
                    pos[i] = arr.GetLowerBound(i);
                }

                //an array with an empty dimension has no elements
                bool done = arr.Length == 0;
                while (done == false)
                {
                    object element = arr.GetValue(pos);
                    if (tcode == (byte)TypeCode.Object)
                    {
                        if (elementType.IsValueType || elementType.IsSealed)
                        {
                            ushort id = element == null ? (ushort)0 : Schedule(element);
                            WriteUInt16(id);
                        }
                        else
                        {
                            if (element == null)
                            {
                                WriteByte((byte)TypeCode.Empty);
                            }
                            else
                            {
                                byte ttcode = GetTypeCode(element.GetType());
                                WriteByte(ttcode);
                                if (ttcode == (byte)TypeCode.Object)
                                {
                                    ushort id = Schedule(element);
                                    WriteUInt16(id);
                                }
                                else
                                {
                                    WriteBuiltInType(ttcode, element);
                                }
                            }
                        }
                    }
                    else
                    {
                        WriteBuiltInType(tcode, element);
                    }

                    for (int n = rank - 1; n > -1; n--)
                    {
                        pos[n]++;
                        if (pos[n] > arr.GetUpperBound(n))
                        {
                            if (n > 0)
                            {
                                pos[n] = arr.GetLowerBound(n);
                            }
                            else
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RunTime type - the type of an object on the File System.
        /// Useful for reconstructing the type when accessing the File System
        /// </summary>
        /// <param name="type">Type to get the runtime type for</param>
        protected virtual void WriteRunTimeType(Type type)
        {
            ushort id = GetTypeID(type);

            WriteUInt16(id);

            if (id == 0)
            {
                WriteString(type.AssemblyQualifiedName);
            }
        }

        /// <summary>
        /// Writes defined types to the File System
        /// </summary>
        /// <param name="code">Type to save</param>
        /// <param name="graph">Object to save</param>
        protected virtual void WriteBuiltInType(byte code, object graph)
        {
            switch (code)
            {
                case (byte)TypeCode.Char:
                    WriteChar((char)graph);
                    break;
                case (byte)TypeCode.String:
                    WriteString((string)graph);
                    break;
                case (byte)TypeCode.Single:
                    WriteSingle((float)graph);
                    break;
                case (byte)TypeCode.Double:
                    WriteDouble((double)graph);
                    break;
                case (byte)TypeCode.Byte:
                    WriteByte((byte)graph);
                    break;
                case (byte)TypeCode.SByte:
                    WriteSByte((sbyte)graph);
                    break;
                case (byte)TypeCode.Boolean:
                    WriteBoolean((bool)graph);
                    break;
                case (byte)TypeCode.Int16:
                    WriteInt16((short)graph);
                    break;
                case (byte)TypeCode.UInt16:
                    WriteUInt16((ushort)graph);
                    break;
                case (byte)TypeCode.Int32:
                    WriteInt32((int)graph);
                    break;
                case (byte)TypeCode.UInt32:
                    WriteUInt32((uint)graph);
                    break;
                case (byte)TypeCode.Int64:
                    WriteInt64((long)graph);
                    break;
                case (byte)TypeCode.UInt64:
                    WriteUInt64((ulong)graph);
                    break;
                case (byte)TypeCode.DateTime:
                    WriteDateTime((DateTime)graph);
                    break;
                case (byte)TypeCode.DBNull:
                    break;
                case (byte)TypeCode.Decimal:
                    WriteDecimal((decimal)graph);
                    break;
                case (byte)TypeCode.Empty:
                    break;
                default:
                    throw new SerializationException("Unknown built-in type: " + code.ToString());
            }
        }


        /// <summary>
        /// Writes a DateTime to the File System
        /// </summary>
        /// <param name="val">DateTime to save</param>
        protected void WriteDateTime(DateTime val)
        {
            WriteInt64(val.ToBinary());
        }

        /// <summary>
        /// Writes a decimal to the File System
        /// </summary>
        /// <param name="val">Decimal to save</param>
        protected void WriteDecimal(decimal val)
        {
            WriteDouble(Convert.ToDouble(val));
        }

        /// <summary>
        /// Writes a string to the File System
        /// </summary>
        /// <param name="str">String to save</param>
        protected void WriteString(string str)
        {
            if (str == null)
            {
                str = "";
            }
            Byte[] data = Encoding.UTF8.GetBytes(str);
            WriteUInt32((uint)data.Length);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a UInt32 (unsigned 32 bit int) to the File System
        /// </summary>
        /// <param name="val">UInt32 to save</param>
        protected void WriteUInt32(UInt32 val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a single (Float) to the File System
        /// </summary>
        /// <param name="val">Float to save</param>
        protected void WriteSingle(float val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a Double to the File System
        /// </summary>
        /// <param name="val">Double to save</param>
        protected void WriteDouble(double val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a Char to the File System
        /// </summary>
        /// <param name="val">Char to save</param>
        protected void WriteChar(char val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a byte to the File System
        /// </summary>
        /// <param name="val">Byte to save</param>
        protected void WriteByte(byte val)
        {
            _stream.WriteByte(val);
        }

        /// <summary>
        /// Writes an sbyte (signed byte) to the File System
        /// </summary>
        /// <param name="val">SByte to save</param>
        protected void WriteSByte(sbyte val)
        {
            _stream.WriteByte((byte)val);
        }

        /// <summary>
        /// Writes a bool to the File System
        /// </summary>
        /// <param name="val">Bool to save</param>
        protected void WriteBoolean(bool val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a UInt16 (Unsigned 16-Bit int) to the File System
        /// </summary>
        /// <param name="val">UInt16 to save</param>
        protected void WriteUInt16(UInt16 val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes an Int16 to the File System
        /// </summary>
        /// <param name="val">Int16 to save</param>
        protected void WriteInt16(Int16 val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes an Int32 to the File System
        /// </summary>
        /// <param name="val">Int32 to save</param>
        protected void WriteInt32(Int32 val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a UInt64 (unsigned 64 bit int) to the File System
        /// </summary>
        /// <param name="val">UInt64 to save</param>
        protected void WriteUInt64(UInt64 val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes an Int64 to the File System
        /// </summary>
        /// <param name="val">Int64 to save</param>
        protected void WriteInt64(Int64 val)
        {
            Byte[] data = BitConverter.GetBytes(val);
            _stream.Write(data, 0, data.Length);
        }
        #endregion

        #region Deserialization Implementation
        /// <summary>
        /// Deserializes an object stored on the File System
        /// </summary>
        /// <param name="stream">File Stream to deserialize from</param>
        /// <returns>Unserialized object</returns>
        public virtual object Deserialize(Stream stream)
        {
            _stream = stream;

            //check to see if the file was opened correctly 
            if (_stream == null)
            {
                throw (new ArgumentNullException("stream"));
            }

            if (_stream.CanRead == false)
            {
                throw (new ArgumentException("Cannot read from stream", "stream"));
            }

            if (_stream.Length == 0)
            {
                throw (new SerializationException("Stream has no data"));
            }

            _objectManager = new ObjectManager(_selector, _context);
            _count = ReadUInt16();
            object obj = null;
            ushort numRead = 0;

            do
            {
                byte tcode = ReadByte();
                object newObj = ReadObject(tcode);
                numRead++;

                if (obj == null)
                {
                    obj = newObj;
                }
            }
            while (_stream.Position != _stream.Length);

            if (_count != numRead)
            {
                throw (new SerializationException("Object count read (" + numRead.ToString() + ") not equal to object count written (" + _count.ToString() + ")"));
            }

            _objectManager.DoFixups();

            _objectManager.RaiseDeserializationEvent();

            //returns the root-level node
            return (obj);
        }

        /// <summary>
        /// Reads an object from the File System
        /// </summary>
        /// <param name="code">Type Code to read as</param>
        /// <returns>Unserialized Object</returns>
        protected object ReadObject(byte code)
        {
            if (code == (byte)TypeCode.Object)
            {
                ushort id = ReadUInt16();
                Type type = ReadRunTimeType();

                ISerializationSurrogate surrogate = null;
                if (_selector != null)
                {
                    ISurrogateSelector temp = null;
                    surrogate = _selector.GetSurrogate(type, _context, out temp);
                }

                if (surrogate != null)
                {
                    return (ReadData(surrogate, type, id));
                }
                else if (type.IsSerializable)
                {
                    Type interfaceType = type.GetInterface("ISerializable");
                    if (interfaceType != null)
                    {
                        return (ReadData(surrogate, type, id));
                    }
                    else if (type.IsArray == true)
                    {
                        return (ReadArray(type, id));
                    }
                    else
                    {
                        return (ReadClass(type, id));
                    }
                }
                else
                {
                    throw (new SerializationException("Cannot deserialize type " + type.ToString()));
                }
            }
            else
            {
                return (ReadBuiltInType(code));
            }
        }

        /// <summary>
        /// Reads an object from the File System using serialization information
        /// </summary>
        /// <param name="surrogate">Serialization Surrogate</param>
        /// <param name="type">Type of object to read</param>
        /// <param name="id">Unique ID of object</param>
        /// <returns>Unserialized Object</returns>
        protected object ReadData(ISerializationSurrogate surrogate, Type type, ushort id)
        {
            object obj = FormatterServices.GetUninitializedObject(type);

            _objectManager.RaiseOnDeserializingEvent(obj);

            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
            int memberCount = ReadInt32();
            for (int i = 0; i < memberCount; i++)
            {
                string name = ReadString();
                byte tcode = ReadByte();
                if (tcode == (byte)TypeCode.Empty)
                {
                    info.AddValue(name, null);
                }
                else if (tcode == (byte)TypeCode.Object)
                {
                    ushort refID = ReadUInt16();
                    _objectManager.RecordDelayedFixup(id, name, refID);
                }
                else
                {
                    info.AddValue(name, ReadBuiltInType(tcode));
                }
            }

            _objectManager.RegisterObject(obj, id, info);

            return (obj);
        }

        /// <summary>
        /// Reads an array from the File System using serialization information
        /// </summary>
        /// <param name="type">Type of object to read</param>
        /// <param name="id">Unique ID of object</param>
        /// <returns>Unserialized Object</returns>
        protected object ReadArray(Type type, ushort id)
        {
            int rank = ReadInt32();
            Array arr = null;

            //arrays are either value or jagged
            if (rank == 1)
            {
                int length = ReadInt32();
                Type elementType = type.GetElementType();
                arr = Array.CreateInstance(elementType, length);

                _objectManager.RaiseOnDeserializingEvent(arr);

                byte tcode = GetTypeCode(elementType);
                for (int i = 0; i < length; i++)
                {
                    if (tcode == (byte)TypeCode.Object)
                    {
                        if (elementType.IsValueType || elementType.IsSealed)
                        {
                            ushort refID = ReadUInt16();
                            if (refID != 0)
                            {
                                _objectManager.RecordArrayElementFixup(id, i, refID);
                            }
                        }
                        else
                        {
                            byte ttcode = ReadByte();
                            if (ttcode == (byte)TypeCode.Empty)
                            {
                                arr.SetValue(null, i);
                            }
                            else if (ttcode == (byte)TypeCode.Object)
                            {
                                ushort refID = ReadUInt16();
                                _objectManager.RecordArrayElementFixup(id, i, refID);
                            }
                            else
                            {
                                arr.SetValue(ReadBuiltInType(ttcode), i);
                            }
                        }
                    }
                    else
                    {
                        arr.SetValue(ReadBuiltInType(tcode), i);
                    }
                }
            }
            else
            {
                int[] lengths = new int[rank];
                for (int i = 0; i < rank; i++)
                {
                    lengths[i] = ReadInt32();
                }

                Type elementType = type.GetElementType();
                arr = Array.CreateInstance(elementType, lengths);

                _objectManager.RaiseOnDeserializingEvent(arr);

                byte tcode = GetTypeCode(elementType);
                int[] pos = new int[rank];
                for (int i = 0; i < rank; i++)
                {
                    pos[i] = arr.GetLowerBound(i);
                }

                bool done = arr.Length == 0;
                while (done == false)
                {
                    if (tcode == (byte)TypeCode.Object)
                    {
                        if (elementType.IsValueType || elementType.IsSealed)
                        {
                            ushort refID = ReadUInt16();
                            if (refID != 0)
                            {
                                _objectManager.RecordArrayElementFixup(id, pos, refID);
                            }
                        }
                        else
                        {
                            byte ttcode = ReadByte();
                            if (ttcode == (byte)TypeCode.Empty)
                            {
                                arr.SetValue(null, pos);
                            }
                            else if (ttcode == (byte)TypeCode.Object)
                            {
                                ushort refID = ReadUInt16();
                                _objectManager.RecordArrayElementFixup(id, pos, refID);
                            }
                            else
                            {
                                arr.SetValue(ReadBuiltInType(ttcode), pos);
                            }
                        }
                    }
                    else
                    {
                        arr.SetValue(ReadBuiltInType(tcode), pos);
                    }

                    for (int i = rank - 1; i >= 0; i--)
                    {
                        pos[i]++;
                        if (pos[i] > arr.GetUpperBound(i))
                        {
                            if (i > 0)
                            {
                                pos[i] = arr.GetLowerBound(i);
                            }
                            else
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

            }
            _objectManager.RegisterObject(arr, id);

            return (arr);
        }

        /// <summary>
        /// Reads a class from the File System, but only its serializable members
        /// </summary>
        /// <param name="type">Type of object to read</param>
        /// <param name="id">Unique ID of object</param>
        /// <returns>Unserialized Object</returns>
        protected object ReadClass(Type type, ushort id)
        {
            object obj = FormatterServices.GetUninitializedObject(type);

            _objectManager.RaiseOnDeserializingEvent(obj);

            MemberInfo[] mi = FormatterServices.GetSerializableMembers(type, _context);

            List<MemberInfo> meminfo = new List<MemberInfo>();
            List<object> objs = new List<object>();

            int i = 0;
            while (i < mi.Length)
            {
                byte tcode = ReadByte();

                if (tcode == (byte)TypeCode.Object)
                {
                    ushort refID = ReadUInt16();
                    if (refID == 0)
                    {
                        objs.Add(null);
                    }
                    else
                    {
                        _objectManager.RecordFixup(id, mi[i], refID);
                    }
                }
                else
                {
                    meminfo.Add(mi[i]);
                    objs.Add(ReadBuiltInType(tcode));
                }

                i++;
            }

            FormatterServices.PopulateObjectMembers(obj, meminfo.ToArray(), objs.ToArray());

            _objectManager.RegisterObject(obj, id);

            return (obj);
        }

        /// <summary>
        /// RunTime type - the type of an object on the File System.
        /// Useful for reconstructing the type when accessing the File System
        /// </summary>
        /// <returns>Type of object to read</returns>
        protected virtual Type ReadRunTimeType()
        {
            ushort typeID = ReadUInt16();
            if (typeID == 0)
            {
                string typeString = ReadString();
                if (_reportTypes == true)
                {
                    Debug.Log("Unregistered Type: " + typeString);
                }
                Type type = null;
                if (_binder != null)
                {
                    string typeName;
                    string assemblyName;
                    SplitTypeName(typeString, out typeName, out assemblyName);
                    type = _binder.BindToType(assemblyName, typeName);
                }
                if (type == null)
                {
                    //a name that no binder binds resolves only to a known type
                    type = Type.GetType(typeString);
                    if (type != null && IsKnownType(type) == false)
                    {
                        throw (new SerializationException("Type " + typeString + " is not allowed"));
                    }
                }
                if (type == null)
                {
                    throw (new SerializationException("Cannot resolve type " + typeString));
                }
                return (type);
            }
            return (GetRegisteredType(typeID));
        }

        private static void SplitTypeName(string qualifiedName, out string typeName, out string assemblyName)
        {
            int depth = 0;
            for (int i = 0; i < qualifiedName.Length; i++)
            {
                char c = qualifiedName[i];
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    typeName = qualifiedName.Substring(0, i).Trim();
                    assemblyName = qualifiedName.Substring(i + 1).Trim();
                    return;
                }
            }
            typeName = qualifiedName;
            assemblyName = "";
        }

        /// <summary>
        /// Reads the File System for built-in types
        /// </summary>
        /// <param name="code">Type to read</param>
        /// <returns>Unserialized Object</returns>
        protected virtual object ReadBuiltInType(byte code)
        {
            switch (code)
            {
                case (byte)TypeCode.Char:
                    return (ReadChar());
                case (byte)TypeCode.String:
                    return (ReadString());
                case (byte)TypeCode.Single:
                    return (ReadSingle());
                case (byte)TypeCode.Double:
                    return (ReadDouble());
                case (byte)TypeCode.Byte:
                    return (ReadByte());
                case (byte)TypeCode.SByte:
                    return (ReadSByte());
                case (byte)TypeCode.Boolean:
                    return (ReadBoolean());
                case (byte)TypeCode.Int16:
                    return (ReadInt16());
                case (byte)TypeCode.UInt16:
                    return (ReadUInt16());
                case (byte)TypeCode.Int32:
                    return (ReadInt32());
                case (byte)TypeCode.UInt32:
                    return (ReadUInt32());
                case (byte)TypeCode.Int64:
                    return (ReadInt64());
                case (byte)TypeCode.UInt64:
                    return (ReadUInt64());
                case (byte)TypeCode.DateTime:
                    return (ReadDateTime());
                case (byte)TypeCode.DBNull:
                    return (DBNull.Value);
                case (byte)TypeCode.Decimal:
                    return (ReadDecimal());
                case (byte)TypeCode.Empty:
                    return (null);
                default:
                    throw (new SerializationException("Unknown built in type: " + code.ToString()));
            }
        }

        /// <summary>
        /// Reads a DateTime from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected DateTime ReadDateTime()
        {
            return (DateTime.FromBinary(ReadInt64()));
        }

        /// <summary>
        /// Reads a Decimal from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected decimal ReadDecimal()
        {
            return (Convert.ToDecimal(ReadDouble()));
        }

        /// <summary>
        /// Reads a String from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected string ReadString()
        {
            UInt32 length = ReadUInt32();
            Byte[] data = new Byte[length];
            _stream.Read(data, 0, data.Length);
            return (Encoding.UTF8.GetString(data));
        }

        /// <summary>
        /// Reads a unsigned 32-bit integer from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected UInt32 ReadUInt32()
        {
            Byte[] data = new Byte[4];
            _stream.Read(data, 0, 4);
            return (BitConverter.ToUInt32(data, 0));
        }

        /// <summary>
        /// Reads a Single (Float) from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected float ReadSingle()
        {
            Byte[] data = new Byte[4];
            _stream.Read(data, 0, 4);
            return (BitConverter.ToSingle(data, 0));
        }

        /// <summary>
        /// Reads a Double from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected double ReadDouble()
        {
            Byte[] data = new Byte[8];
            _stream.Read(data, 0, 8);
            return (BitConverter.ToDouble(data, 0));
        }

        /// <summary>
        /// Reads a byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected byte ReadByte()
        {
            Byte[] data = new Byte[1];
            _stream.Read(data, 0, 1);
            return (data[0]);
        }

        /// <summary>
        /// Reads a char from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected char ReadChar()
        {
            Byte[] data = new Byte[2];
            _stream.Read(data, 0, 2);
            return (BitConverter.ToChar(data, 0));
        }

        /// <summary>
        /// Reads an signed byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected sbyte ReadSByte()
        {
            Byte[] data = new Byte[1];
            _stream.Read(data, 0, 1);
            return ((sbyte)data[0]);
        }

        /// <summary>
        /// Reads a bool from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected bool ReadBoolean()
        {
            Byte[] data = new Byte[1];
            _stream.Read(data, 0, 1);
            return (BitConverter.ToBoolean(data, 0));
        }

        /// <summary>
        /// Reads an unsigned 16-bit byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected UInt16 ReadUInt16()
        {
            Byte[] data = new Byte[2];
            _stream.Read(data, 0, 2);
            return (BitConverter.ToUInt16(data, 0));
        }

        /// <summary>
        /// Reads a 16-bit byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected Int16 ReadInt16()
        {
            Byte[] data = new Byte[2];
            _stream.Read(data, 0, 2);
            return (BitConverter.ToInt16(data, 0));
        }

        /// <summary>
        /// Reads a 32-bit byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected Int32 ReadInt32()
        {
            Byte[] data = new Byte[4];
            _stream.Read(data, 0, 4);
            return (BitConverter.ToInt32(data, 0));
        }

        /// <summary>
        /// Reads an unsigned 64-bit byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected UInt64 ReadUInt64()
        {
            Byte[] data = new Byte[8];
            _stream.Read(data, 0, 8);
            return (BitConverter.ToUInt64(data, 0));
        }

        /// <summary>
        /// Reads a 64-bit byte from the File System
        /// </summary>
        /// <returns>Unserialized Object</returns>
        protected Int64 ReadInt64()
        {
            Byte[] data = new Byte[8];
            _stream.Read(data, 0, 8);
            return (BitConverter.ToInt64(data, 0));
        }
        #endregion

        //fields
        #region formatter fields/properties
        //registered types and their ids
        private static Dictionary<Type, ushort> _typeMap = new Dictionary<Type, ushort>();

        public static void Register<T>()
        {
            if (_typeMap.Count == ushort.MaxValue)
            {
                throw (new ArgumentOutOfRangeException("typemap", "Too many registered types."));
            }

            if (_typeMap.ContainsKey(typeof(T)) == false)
            {
                _typeMap.Add(typeof(T), (ushort)(_typeMap.Count + 1));
            }
        }

        public static void Register(Type t)
        {
            if (_typeMap.Count == ushort.MaxValue)
            {
                throw (new ArgumentOutOfRangeException("typemap", "Too many registered types."));
            }

            if (_typeMap.ContainsKey(t) == false)
            {
                _typeMap.Add(t, (ushort)(_typeMap.Count + 1));
            }
        }

        /// <summary>
        /// Whether a type named on the File System may be read when no binder binds it:
        /// a registered type, a built-in one, or an array or generic collection of those
        /// </summary>
        /// <param name="type">Type named on the File System</param>
        /// <returns>True when the type is allowed</returns>
        internal static bool IsKnownType(Type type)
        {
            if (_typeMap.ContainsKey(type) || type == typeof(object) || Type.GetTypeCode(type) != TypeCode.Object)
            {
                return (true);
            }
            if (type.IsArray)
            {
                return (IsKnownType(type.GetElementType()));
            }
            if (type.Namespace != "System.Collections.Generic")
            {
                return (false);
            }
            foreach (Type arg in type.GetGenericArguments())
            {
                if (IsKnownType(arg) == false)
                {
                    return (false);
                }
            }
            return (true);
        }

        protected ushort GetTypeID(Type type)
        {
            if (_typeMap.ContainsKey(type) == true)
            {
                return (_typeMap[type]);
            }

            return (0);
        }

        protected Type GetRegisteredType(ushort id)
        {
            foreach (KeyValuePair<Type, ushort> kvp in _typeMap)
            {
                if (kvp.Value == id)
                {
                    return (kvp.Key);
                }
            }

            throw (new ArgumentOutOfRangeException("id", "Couldn't find registered type: " + id.ToString()));
        }

        //Variables
        private Stream _stream;
        private StreamingContext _context;
        private ISurrogateSelector _selector;
        private SerializationBinder _binder;

        private Queue<object> _workQueue = new Queue<object>();
        private Dictionary<object, ushort> _objectTable = new Dictionary<object, ushort>();
        private ObjectManager _objectManager;
        private SerializationObjectManager _serializeObjectManager;

        //object count
        private ushort _count = 0;

        /// <summary>
        /// Gets or sets the binder used for the serializer.
        /// </summary>
        public SerializationBinder Binder
        {
            get { return (_binder); }
            set { _binder = value; }
        }

        /// <summary>
        /// Gets or sets the context used for the serializer.
        /// </summary>
        public StreamingContext Context
        {
            get { return (_context); }
            set { _context = value; }
        }

        /// <summary>
        /// Gets or sets the surrogate selector for the serializer.
        /// </summary>
        public ISurrogateSelector SurrogateSelector
        {
            get { return (_selector); }
            set { _selector = value; }
        }
        #endregion
    }
}
