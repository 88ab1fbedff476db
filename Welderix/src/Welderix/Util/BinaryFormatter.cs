/*
 * Writes an object graph to a stream in a compact binary layout and reads it back, implementing
 * IFormatter. Serialize writes the root type's assembly-qualified name, then hands off to
 * WriteType, which chooses an array, generic, class, string, value-type or surrogate writer; these
 * recurse into members. Deserialize mirrors this with the Read methods, so each writer and its
 * reader must consume the same bytes in the same order. Primitives go through BitConverter in the
 * machine's byte order, and strings are UTF-8 with a uint length prefix. The stream is held in a
 * field for one Serialize or Deserialize call, and objects needing IDeserializationCallback are
 * collected while reading and called back once the whole graph is built.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Welderix.Util;

namespace Welderix.Util
{
	/// <summary>
	/// Every Read and Write helper shares _stream, so one instance can serve only one Serialize or
	/// Deserialize call at a time.
	/// </summary>
	public class BinaryFormatter : IFormatter
	{
		/// <summary>
		/// Set at the start of each Serialize or Deserialize call and used by every primitive
		/// reader and writer that follows.
		/// </summary>
		private Stream                       _stream;
		/// <summary>
		/// Passed to surrogates, to ISerializable.GetObjectData and to the special constructor, and
		/// to every attributed serialization callback.
		/// </summary>
		private StreamingContext             _context;
		/// <summary>
		/// When this is null, no surrogate is ever found, and WriteType and ReadType fall through
		/// to the reflection-based paths.
		/// </summary>
		private ISurrogateSelector           _selector;
		/// <summary>
		/// Consulted only while reading type names in ReadRuntimeTypeHandle. Writing always emits
		/// the full assembly-qualified name.
		/// </summary>
		private SerializationBinder          _binder;
		/// <summary>
		/// Filled by ReadClass and ReadSurrogateType during one Deserialize call, then walked by
		/// FixUp. Deserialize clears it first.
		/// </summary>
		private List<object>                 _fixupList = new List<object>();
		
		public SerializationBinder           Binder           { get { return _binder; }               set { _binder = value; } }
		public StreamingContext              Context          { get { return _context; }              set { _context = value; } }
		public ISurrogateSelector            SurrogateSelector{ get { return _selector; }             set { _selector = value; } }

		public BinaryFormatter( StreamingContext sc )
		{
			_context = sc;
		}

		public BinaryFormatter()
		{
			// The default context carries StreamingContextStates.Other, which is what callbacks
			// and surrogates receive unless another context is passed in.
			_context = new StreamingContext( StreamingContextStates.Other );
		}

		public virtual void Serialize( Stream stream, object graph )
		{
			// The field is assigned before the null check, so after an ArgumentNullException it
			// holds null until the next call.
			_stream = stream;
			
			if(_stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			
			if(graph == null)
			{
				throw new ArgumentNullException("graph");
			}
			
			if(!_stream.CanWrite)
			{
				throw new ArgumentException("Cannot write to stream", "stream");
			}

			//Serialize the runtime information
			WriteRuntimeTypeHandle( graph.GetType() );
			// The root is written with its runtime type as the declared type, so WriteClass
			// records "same type" and stores no second name. The reader then uses the name read
			// back as the declared type.
			WriteType( graph.GetType(), graph );
		}

		public virtual object Deserialize( Stream stream )
		{
			_stream = stream;
			object graph;

			if(_stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			if(!_stream.CanRead)
			{
				throw new ArgumentException("Cannot read from stream", "stream");
			}

			// Clearing here keeps callbacks queued by an earlier Deserialize on this instance from
			// running again.
			_fixupList.Clear();
			
			// Emptiness can be checked only on seekable streams. A non-seekable empty stream goes
			// on to the read calls below.
			if(_stream.CanSeek && _stream.Length == 0)
			{
				throw new SerializationException("Stream has no data");
			}
			

			//Deserialize the runtime information
			Type type = ReadRuntimeTypeHandle();
			
			// Reading follows the same order Serialize wrote: the type name first, then the body
			// for that type.
			graph = ReadType( type );
			
			//For l3 surrogates, fix them up
			FixUp();
			
			return graph;
		}

		/// <summary>
		/// Calls OnDeserialization, with a null sender because the argument array's one slot is
		/// null, on each queued object in the order it was queued. ReadClass queues an object only
		/// after its fields are read, so inner objects come first: for A holding a B, B's callback
		/// runs before A's.
		/// </summary>
		protected virtual void FixUp()
		{
			//Call fixup interface
			foreach( object deserializedObject in _fixupList )
			{
				// The interface is looked up by name, so any interface called
				// IDeserializationCallback qualifies.
				Type interfaceType = deserializedObject.GetType().GetInterface( "IDeserializationCallback" );
				if( interfaceType != null )
				{
					MethodInfo mi = interfaceType.GetMethod( "OnDeserialization" );
					
					mi.Invoke( deserializedObject, new object[1] );
				}
			}
		}

		//Predates .NET's "generic" deserialization, note that this is *matching* .NET's arguments and such
		protected virtual void WriteRuntimeTypeHandle( Type type )
		{
			// Goes through WriteString, so the name is a uint byte count followed by UTF-8 bytes.
			WriteString( type.AssemblyQualifiedName );
		}

		protected virtual Type ReadRuntimeTypeHandle()
		{
			// This name comes straight from the stream and decides which type is instantiated
			// below.
			string attributedName = ReadString();

			if( _binder != null )
			{
				// The split is made at the first comma outside square brackets, because generic
				// names carry commas inside their argument lists. For "List`1[[System.Int32,
				// mscorlib]], mscorlib" the comma inside [[...]] is skipped, and the type name is
				// everything before the last ", mscorlib".
				int split = IndexOfAssemblySeparator( attributedName );
				string typeName = split < 0 ? attributedName : attributedName.Substring( 0, split ).Trim();
				string assemblyName = split < 0 ? string.Empty : attributedName.Substring( split + 1 ).Trim();

				// A binder that returns null for this pair falls through to the Type.GetType path
				// below.
				Type bound = _binder.BindToType( assemblyName, typeName );
				if( bound != null )
				{
					return bound;
				}
			}

			//A name that no binder binds resolves only to a type that GameFormatter knows
			Type type = Type.GetType( attributedName );
			// Type.GetType gives null for a name it cannot resolve. That null is returned as is,
			// and ReadClass, ReadStruct and ReadSurrogateType then fall back to the declared type.
			if( type != null && !GameFormatter.IsKnownType( type ) )
			{
				throw new SerializationException("Type " + attributedName + " is not allowed");
			}
			return type;
		}

		/// <summary>
		/// Tracks bracket depth: '[' adds one and ']' removes one, and only a comma at depth zero
		/// counts. Returns -1 when there is no such comma, and the whole string is then treated as
		/// the type name.
		/// </summary>
		private static int IndexOfAssemblySeparator( string name )
		{
			int depth = 0;
			for( int i = 0 ; i < name.Length ; ++i )
			{
				char c = name[i];
				if( c == '[' ) ++depth;
				else if( c == ']' ) --depth;
				else if( c == ',' && depth == 0 ) return i;
			}
			return -1;
		}

		/// <summary>
		/// Rejects a stored runtime type that the declared type cannot hold. For example, a field
		/// declared as a base class but stored as string throws here before any object is created.
		/// </summary>
		private static void CheckAssignable( Type declared, Type actual )
		{
			if( !declared.IsAssignableFrom( actual ) )
			{
				throw new SerializationException("Type " + actual.ToString() + " is not compatible with " + declared.ToString() );
			}
		}

		protected void WriteGUID ( Guid value )
		{
			// Guid.ToByteArray gives 16 bytes, so a Guid costs a 4-byte length plus 16 bytes.
			// ReadGUID trusts the stored length when sizing its buffer.
			byte[] buffer = value.ToByteArray();
			WriteInt32( buffer.Length );
			_stream.Write( buffer, 0, buffer.Length );
		}

		protected Guid ReadGUID()
		{
			// The length comes from the stream and sizes the buffer, and Guid's byte-array
			// constructor accepts exactly 16 bytes.
			int size = ReadInt32();
			byte[] buffer = new byte[size];
			_stream.Read( buffer, 0, size ); 
			
			return new Guid( buffer );
		}

		/// <summary>
		/// The branch order matters. Arrays are tested before generics, and generics before plain
		/// classes, because List&lt;T&gt; and similar types are classes too. Strings are classes
		/// but have their own branch, and enums and primitives go through WriteValueType. ReadType
		/// tests in the same order and must reach the same branch for the same declared type.
		/// </summary>
		protected virtual void WriteType( Type type, object graph )
		{
			//The reader only knows the declared type, so the surrogate is chosen by it
			ISurrogateSelector selector = null;
			// The surrogate is looked up by the declared type, and ReadType does the same, so
			// writer and reader need selectors that agree on which declared types have surrogates.
			ISerializationSurrogate surrogate = _selector != null ? _selector.GetSurrogate( type, _context, out selector ) : null;

			if( type.IsSerializable && surrogate == null )
			{
				if( type.IsArray )
				{
					WriteArray( type, graph );
				}
				else if( type.IsGenericType )
				{
					WriteGenericType( type, graph );
				}
				else if( type.IsClass && type != typeof( string ) )
				{
					WriteClass( type, graph );
				}
				else if( type.IsClass && type == typeof( string ) )
				{
					WriteString( (string) graph );
				}
				else if( type.IsValueType )
				{
					WriteValueType( type, graph );
				}
				else
				{
					// Nothing is written here. ReadType takes the matching branch, consumes
					// nothing and returns null.
					Debug.Log( "Need to add type: " + type ); 
				}
			}
			else if( surrogate != null )
			{
				// Only the presence of a surrogate for the declared type is decided here.
				// WriteSurrogateType looks again using the runtime type.
				WriteSurrogateType( type, graph );
			}
			else
			{
				throw new SerializationException("Cannot serialize type " + type.ToString() );
			}
		}

		protected virtual void WriteSurrogateType( Type type, object graph )
		{
			// For a null graph the declared type stands in, and only a false presence flag is
			// written.
			Type graphType = graph != null ? graph.GetType() : type;

			ISurrogateSelector selector = null;
			// The surrogate that writes the data is chosen by the runtime type, matching
			// ReadSurrogateType, which selects by the type it resolves from the stream.
			ISerializationSurrogate surrogate = _selector != null ? _selector.GetSurrogate( graphType, _context, out selector ) : null;

			// Layout: presence flag; same-type flag; the runtime type name when it differs; an int
			// entry count; then name, type name and value for each entry.
			WriteBoolean( graph != null );
			
			if( graph != null )
			{
				WriteBoolean( type == graphType ); //Whether the two types are the same

				if( type != graphType )
				{
					//We store the type as well.  .NET would check to make sure the types are "similar", which I have never seen happen outside of the installer.  I'm going to just skip that.
					WriteRuntimeTypeHandle( graphType );
				}

				//Invoke OnSerializing attributed callbacks
				MethodInfo[] minfos = surrogate.GetType().GetMethods( BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
				
				// With DeclaredOnly, only methods declared on the surrogate's own class are
				// scanned. The callbacks run on the surrogate, not on the object being written.
				foreach( MethodInfo minfo in minfos )
				{
					object[] attributes = minfo.GetCustomAttributes( typeof(OnSerializingAttribute), false );
					foreach( object attribute in attributes )
					{
						minfo.Invoke( surrogate, new object[1] { _context } );
					}
				}

				// The info carries the runtime type, and the surrogate fills it in through
				// GetObjectData.
				SerializationInfo info = new SerializationInfo( graphType, new FormatterConverter() );

					surrogate.GetObjectData( graph, info, _context );

				// The reader loops exactly this many times, reading name, type and value in the
				// order below.
				WriteInt32( info.MemberCount );
				foreach( SerializationEntry entry in info )
				{
					WriteString( entry.Name );
					// Each entry's type name is stored so the reader can call ReadType with the
					// same declared type the value is written against here.
					WriteRuntimeTypeHandle( entry.ObjectType );
					WriteType( entry.ObjectType, entry.Value );
				}


				//Invoke OnSerialized attributed callbacks
				foreach( MethodInfo minfo in minfos )
				{
					object[] attributes = minfo.GetCustomAttributes( typeof(OnSerializedAttribute), false );
					foreach( object attribute in attributes )
					{
						minfo.Invoke( surrogate, new object[1] { _context } );
					}
				}
			}
		}

		/// <summary>
		/// Layout: presence flag, uint element count, then each element written against the element
		/// type. A derived element in an array of a base class therefore gets its own type name
		/// through WriteClass.
		/// </summary>
		protected virtual void WriteArray( Type type, object graph )
		{
			if( type.IsSerializable )
			{
				if( type.GetElementType().IsSerializable )
				{
					WriteBoolean( graph != null );

					if( graph != null )
					{
						//Note that graph is type arrayType at this point
						Type elementType = type.GetElementType();
						
						Array graphArray = (Array) graph;
					
						WriteUInt32( (uint) graphArray.Length );
						
						for( int i = 0 ; i < graphArray.Length ; ++i )
						{
							WriteType( elementType, graphArray.GetValue( i ) );
						}
					}
				}
				else
				{
					throw new SerializationException("Cannot serialize type " + type.GetElementType().ToString() );
				}
			}
			else
			{
				throw new SerializationException("Cannot serialize type " + type.ToString() );
			}
		}

		/// <summary>
		/// Layout: presence flag; same-type flag; the runtime type name when it differs; then
		/// either ISerializable entries (int count plus name, type and value triples) or every
		/// serializable field in GetFields order. The branch depends on whether the runtime type
		/// implements ISerializable.
		/// </summary>
		protected virtual void WriteClass( Type type, object graph )
		{
			Type graphType = graph != null ? graph.GetType() : type;

			if( type.IsSerializable )
			{
				WriteBoolean( graph != null );

				if( graph != null )
				{
					WriteBoolean( type == graphType ); //Whether the two types are the same
					
					if( type != graphType )
					{
						//We store the type as well.  .NET would check to make sure the types are "similar", which I have never seen happen outside of the installer.  I'm going to just skip that.
						WriteRuntimeTypeHandle( graphType );
					}

					//Invoke OnSerializing attributed callbacks
					MethodInfo[] minfos = graphType.GetMethods( BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
				
					// DeclaredOnly limits the scan to methods declared on the runtime type itself,
					// so callbacks declared on base classes are not invoked.
					foreach( MethodInfo minfo in minfos )
					{
						object[] attributes = minfo.GetCustomAttributes( typeof(OnSerializingAttribute), false );
						foreach( object attribute in attributes )
						{
							minfo.Invoke( graph, new object[1] { _context } );
						}
					}

					// Matched by interface name on the runtime type. ReadClass makes the same test
					// on the type it resolves, so both sides take the same branch.
					Type iserial = graphType.GetInterface( "ISerializable" );
					if( iserial != null )
					{
						SerializationInfo info = new SerializationInfo( graphType, new FormatterConverter() );

							MethodInfo mi = iserial.GetMethod( "GetObjectData" );
					
							mi.Invoke( graph, new object[2] { info, _context } );

						WriteInt32( info.MemberCount );
						foreach( SerializationEntry entry in info )
						{
							WriteString( entry.Name );
							WriteRuntimeTypeHandle( entry.ObjectType );
							WriteType( entry.ObjectType, entry.Value );
						}
					}
					else
					{
						// Fields are matched only by position: ReadClass walks GetFields with the
						// same flags on the same type. Without DeclaredOnly, this returns
						// inherited public and protected fields, but reflection does not return
						// private fields declared on base classes.
						FieldInfo[] finfos = graphType.GetFields( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
	
						for( int i = 0 ; i < finfos.Length ; ++i )
						{
							// Fields marked NonSerialized are skipped silently. A field whose
							// declared type is not serializable throws instead of being skipped.
							if( finfos[i].IsNotSerialized == false && finfos[i].FieldType.IsSerializable )
							{
								// The field's declared type is passed, so a value of a more
								// derived runtime type is recorded through the same-type flag and
								// type name.
								WriteType( finfos[i].FieldType, finfos[i].GetValue( graph ) );
							}
							else if( finfos[i].IsNotSerialized == false && !finfos[i].FieldType.IsSerializable )
							{
								throw new SerializationException("Cannot serialize type " + finfos[i].FieldType.ToString() );
							}
						}
					}
					
					//Invoke OnSerialized attributed callbacks
					foreach( MethodInfo minfo in minfos )
					{
						object[] attributes = minfo.GetCustomAttributes( typeof(OnSerializedAttribute), false );
						foreach( object attribute in attributes )
						{
							minfo.Invoke( graph, new object[1] { _context } );
						}
					}
				}
			}
			else
			{
				throw new SerializationException("Cannot serialize type " + type.ToString() );
			}
		}

		/// <summary>
		/// Proceeds only if the generic type and every type argument are serializable. Otherwise it
		/// writes nothing and throws, naming the type itself first and then the first argument that
		/// fails.
		/// </summary>
		protected virtual void WriteGenericType( Type type, object graph )
		{
			Type[] classArgs = type.GetGenericArguments();

			bool serializable = type.IsSerializable;
			for( int i = 0 ; i < classArgs.Length ; ++i )
			{
				serializable &= classArgs[i].IsSerializable;
			}
		
			if( serializable )
			{
				WriteBoolean( graph != null );

				if( graph != null )
				{
					if( type.GetGenericTypeDefinition() == typeof( System.Collections.Generic.List<> ) )
					{
						int count = (int) type.GetProperty("Count").GetValue( graph, null );
						// Items are read by index through the "Item" indexer after the count, and
						// each is written against the first type argument.
						WriteUInt32( (uint) count );
						for( int i = 0 ; i < count ; ++i )
						{
							object item = type.GetProperty("Item").GetValue( graph, new object[] { i } );
							WriteType( classArgs[0], item );
						}
					}
					else if( type.GetGenericTypeDefinition() == typeof( System.Collections.Generic.Dictionary<,> ) || type.GetGenericTypeDefinition() == typeof( System.Collections.Generic.SortedDictionary<,> ) )
					{
						//Size
						int count = (int) type.GetProperty("Count").GetValue( graph, null );
						// Writes a uint count, then each key and value in enumeration order.
						// GetEnumerator is invoked by reflection and cast to
						// IDictionaryEnumerator, which both dictionary enumerators implement.
						WriteUInt32( (uint) count );

						IDictionaryEnumerator dictEnumerator = (IDictionaryEnumerator) type.InvokeMember( "GetEnumerator", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, graph, null );

						while( dictEnumerator.MoveNext() )
						{
							WriteType( classArgs[0], dictEnumerator.Key );
							WriteType( classArgs[1], dictEnumerator.Value );
						}
					}
					else if( type.GetGenericTypeDefinition() == typeof( Nullable<> ) )
					{
						// A non-null boxed Nullable<T> holds a plain T, so it is written as T
						// after the presence flag. For an int? field holding 5, the output is true
						// followed by the four bytes of 5, and null gives only false.
						WriteType( classArgs[0], graph );
					}
					else if( type.IsValueType )
					{
						// Other generic structs go straight to WriteStruct after the presence flag
						// above. ReadGenericType reads that flag before calling ReadStruct.
						WriteStruct( type, graph );
					}
					else
					{
						// WriteClass writes its own presence flag after the one above, so other
						// generic classes carry two flags. ReadGenericType and ReadClass read
						// both.
						WriteClass( type, graph );
					}
				}
			}
			else
			{
				if( !type.IsSerializable )
				{
					throw new SerializationException("Cannot serialize type " + type.ToString() );
				}
				
				for( int i = 0  ; i < classArgs.Length ; ++i )
				{
					if( !classArgs[i].IsSerializable )
					{
						throw new SerializationException("Cannot serialize type " + classArgs[i].ToString() );
					}
				}
			}
		}
		
		/// <summary>
		/// Each primitive has its own fixed-width writer. Anything not matched here is an enum or
		/// is written field by field as a struct.
		/// </summary>
		protected virtual void WriteValueType( Type type, object graph )
		{
			if( type == typeof( string ) )
			{
				WriteString( (string) graph );
			}
			else if( type == typeof( float ) )
			{
				WriteSingle( (float) graph );
			}
			else if( type == typeof( double ) )
			{
				WriteDouble( (double) graph );
			}
			else if( type == typeof( byte ) )
			{
				WriteByte( (byte) graph );
			}
			else if( type == typeof( sbyte ) )
			{
				// A signed byte is widened to short and takes two bytes. ReadSByte reads both and
				// keeps the first, which is the low byte on a little-endian machine. For -1 the
				// bytes are FF FF, and the first casts back to -1.
				WriteSByte( (sbyte) graph );
			}
			else if( type == typeof( bool ) )
			{
				// BitConverter writes a bool as a single byte.
				WriteBoolean( (bool) graph );
			}
			else if( type == typeof( short ) )
			{
				WriteInt16( (short) graph );
			}
			else if( type == typeof( ushort ) )
			{
				WriteUInt16( (ushort) graph );
			}
			else if( type == typeof( int ) )
			{
				WriteInt32( (int) graph );
			}
			else if( type == typeof( uint ) )
			{
				WriteUInt32( (uint) graph );
			}
			else if( type == typeof( long ) )
			{
				WriteInt64( (long) graph );
			}
			else if( type == typeof( ulong ) )
			{
				WriteUInt64( (ulong) graph );
			}
			else if( type.IsEnum )
			{
				// Enums are written as their underlying integral type, with no type name.
				WriteEnum( type, graph );
			}
			else
			{
				// Any other value type, such as a user struct, goes field by field through
				// WriteStruct.
				WriteStruct( type, graph );
			}
		}

		/// <summary>
		/// Unlike WriteClass, no presence flag is written, because a boxed value type reaching here
		/// is not null. Layout: same-type flag, the runtime type name when it differs, then each
		/// field in GetFields order.
		/// </summary>
		protected virtual void WriteStruct( Type type, object graph )
		{
			Type graphType = graph.GetType();
			
			if( type.IsSerializable )
			{
				WriteBoolean( type == graphType ); //Whether the two types are the same
				
				if( type != graphType )
				{
					//We store the type as well.  .NET would check to make sure the types are "similar", which I have never seen happen outside of the installer.  I'm going to just skip that.
					WriteRuntimeTypeHandle( graphType );
				}
				
				// Fields are taken from the declared type here, while ReadStruct reads the fields
				// of the type it resolves. Both are the same when the same-type flag is true.
				FieldInfo[] finfos = type.GetFields( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
				
				for( int i = 0 ; i < finfos.Length ; ++i )
				{
					if( finfos[i].IsNotSerialized == false && finfos[i].FieldType.IsSerializable )
					{
						WriteType( finfos[i].FieldType, finfos[i].GetValue( graph ) );
					}
					else if( finfos[i].IsNotSerialized == false && !finfos[i].FieldType.IsSerializable )
					{
						throw new SerializationException("Cannot serialize type " + finfos[i].FieldType.ToString() );
					}
				}
				
			}
			else
			{
				throw new SerializationException("Cannot serialize type " + type.ToString() );
			}
			
		}

		/// <summary>
		/// The boxed enum is passed with its underlying type, and unboxing an enum to its
		/// underlying type is allowed, so WriteValueType's casts work. An enum based on byte with
		/// value 2 becomes a single byte 02.
		/// </summary>
		protected virtual void WriteEnum( Type type, object graph )
		{
			if( type.IsSerializable )
			{
				Type underlyingType = Enum.GetUnderlyingType( type );
				
				WriteValueType( underlyingType, graph );
			}
			else
			{
				throw new SerializationException("Cannot serialize type " + type.ToString() );
			}
		}

		/// <summary>
		/// An empty string writes length 0 with no bytes, which is distinct from null. "ab" writes
		/// 02 00 00 00 61 62 on a little-endian machine.
		/// </summary>
		protected void WriteString( string str )
		{
			//A null string is written as the length uint.MaxValue
			if( str == null )
			{
				// ReadString treats this length as null before allocating anything.
				WriteUInt32( uint.MaxValue );
				return;
			}

			byte[] strBytes = System.Text.Encoding.UTF8.GetBytes( str );
			
			WriteUInt32( (uint) strBytes.Length );
			
			_stream.Write( strBytes, 0, strBytes.Length );
		}

		protected void WriteUInt32( uint val )
		{
			// BitConverter uses the machine's byte order, so the reader must run with the same
			// endianness to decode the same value.
			byte[] valBytes = BitConverter.GetBytes( val );

			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteSingle( float val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteDouble( double val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteByte( byte val )
		{
			_stream.WriteByte( val );
		}
		
		protected void WriteSByte( sbyte val )
		{
			// Widened to short so that two bytes are written, matching the two bytes ReadSByte
			// consumes.
			byte[] valBytes = BitConverter.GetBytes( (short) val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteBoolean( bool val )
		{
			// BitConverter gives one byte for a bool: 1 for true, 0 for false.
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteUInt16( ushort val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteInt16( short val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		protected void WriteInt32( int val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}
		
		protected void WriteUInt64( ulong val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}
		
		protected void WriteInt64( long val )
		{
			byte[] valBytes = BitConverter.GetBytes( val );
			_stream.Write( valBytes, 0, valBytes.Length );
		}

		/// <summary>
		/// Mirrors WriteType branch for branch, with the surrogate chosen by the declared type. A
		/// change to the dispatch order on one side must be made on the other.
		/// </summary>
		protected virtual object ReadType( Type type )
		{
			ISurrogateSelector selector = null;
			ISerializationSurrogate surrogate = _selector != null ? _selector.GetSurrogate( type, _context, out selector ) : null;
			
			if( type.IsSerializable && surrogate == null )
			{
				if( type.IsArray )
				{
					return ReadArray( type );
				}
				else if( type.IsGenericType )
				{
					return ReadGenericType( type );
				}
				else if( type.IsClass && type != typeof( string ) )
				{
					return ReadClass( type );
				}
				else if( type.IsClass && type == typeof( string ) )
				{
					return ReadString( );
				}
				else if( type.IsValueType )
				{
					return ReadValueType( type );
				}
				else
				{
					// Consumes nothing and falls through to return null, matching WriteType, which
					// wrote nothing for this case.
					Debug.Log( "Need to add type: " + type ); 
				}
			}
			else if( surrogate != null )
			{
				return ReadSurrogateType( type );
			}
			// Also reached for a non-serializable type without a surrogate: nothing is read,
			// whereas WriteType threw for it.
			return null;
		}
	
		protected virtual object ReadSurrogateType( Type type )
		{
			object ob = null;
			
			// The presence flag: false means a null was written and nothing else follows.
			if( ReadBoolean() )
			{
				Type objType = null;
				if( !ReadBoolean() )
				{
					objType = ReadRuntimeTypeHandle();
					// An unresolved name falls back to the declared type, so CheckAssignable then
					// passes and the surrogate for the declared type is used.
					if( objType == null )
					{
						Debug.Log( "Can't find type: " + objType );
						Debug.Log( "Have type: " + type );
						objType = type;
					}
					CheckAssignable( type, objType );
				}
				else
				{
					objType = type;
				}
				
				//We have to use the surrogate appropriate for the deserialized object, before the surrogate given at the front
				ISurrogateSelector selector = null;
				// Selected by the resolved type, matching WriteSurrogateType, which chose its
				// surrogate by the runtime type.
				ISerializationSurrogate surrogate = _selector != null ? _selector.GetSurrogate( objType, _context, out selector ) : null;
				
				if( surrogate == null )
				{
					throw new SerializationException("Bad deserialization.  Trying to utilize a surrogate which doesn't exist");
				}
				
				//If there is a constructor with no arguments, invoke it to prevent non-null-initialized references from starting as null.
				if( objType.GetConstructor( Type.EmptyTypes ) != null )
				{
					// GetConstructor with Type.EmptyTypes finds only a public parameterless
					// constructor. Running it applies field initializers, while
					// GetUninitializedObject leaves every field zero or null.
					ob = Activator.CreateInstance( objType );
				}
				else
				{
					//Otherwise create it without the constructor
					ob = FormatterServices.GetUninitializedObject( objType );
				}
				
				//Invoke OnDeserializing attributed callbacks
				{
					// As on the writing side, only methods declared on the surrogate's own class
					// are scanned, and they run on the surrogate.
					MethodInfo[] minfos = surrogate.GetType().GetMethods( BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
					
					foreach( MethodInfo minfo in minfos )
					{
						object[] attributes = minfo.GetCustomAttributes( typeof(OnDeserializingAttribute), false );
						foreach( object attribute in attributes )
						{
							minfo.Invoke( surrogate, new object[1] { _context } );
						}
					}
				}
				
				//Now we have a surrogate and an uninitialized object, we need to deserialize the information into our surrogate
				//Then we can finish serializing our object with a member-wise approach

				SerializationInfo info = new SerializationInfo( objType, new FormatterConverter() );
				// The count is an int from the stream. Zero or a negative value reads no entries.
				int numValues = ReadInt32();
				for( int i = 0 ; i < numValues ; ++i )
				{
					string name = ReadString();
					Type infoType = ReadRuntimeTypeHandle();
					object val = ReadType( infoType );
					// Values are stored with the type read from the stream, which is the declared
					// type the writer used.
					info.AddValue( name, val, infoType );
				}

				//Let the surrogate fill in the object
				surrogate.SetObjectData( ob, info, _context, selector );

				//Invoke OnDeserialized attributed callbacks
				{
					MethodInfo[] minfos = surrogate.GetType().GetMethods( BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
					
					foreach( MethodInfo minfo in minfos )
					{
						object[] attributes = minfo.GetCustomAttributes( typeof(OnDeserializedAttribute), false );
						foreach( object attribute in attributes )
						{
							minfo.Invoke( surrogate, new object[1] { _context } );
						}
					}
				}
				
				//Do fixup
				{
					System.Type interfaceType = surrogate.GetType().GetInterface( "IDeserializationCallback" );
					
					if( interfaceType != null )
					{
						// The surrogate itself, not the object it filled in, is queued, so FixUp
						// calls the surrogate's OnDeserialization.
						_fixupList.Add( surrogate );
					}
				}
			}
			return ob;
		}
	
		/// <summary>
		/// Always builds a one-dimensional array of the element type. A non-serializable array or
		/// element type returns null without reading anything.
		/// </summary>
		protected virtual object ReadArray( Type type )
		{
			if( type.IsSerializable && type.GetElementType().IsSerializable )
			{
				bool nonNULL = ReadBoolean();
				if( nonNULL )
				{
					Type elementType = type.GetElementType();
					
					uint size = ReadUInt32();
					
					// The uint count is widened to long for Array.CreateInstance, and each element
					// is then read against the element type.
					Array array = Array.CreateInstance( elementType, new long[] { (long) size } );
				
					for( int i = 0 ; i < array.Length ; ++i )
					{
						array.SetValue( ReadType( elementType ), i );
					}
					
					return array;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Reads the layout WriteClass produced. A false presence flag returns null, and a
		/// non-serializable declared type throws before reading.
		/// </summary>
		protected virtual object ReadClass( Type type )
		{
			object graph = null;
			
			if( type.IsSerializable )
			{
				if( ReadBoolean() )
				{
					Type graphType = null;
					if( !ReadBoolean() )
					{
						graphType = ReadRuntimeTypeHandle();
						if( graphType == null )
						{
							// Unresolved names fall back to the declared type, so CheckAssignable
							// passes and the declared type's fields are read.
							Debug.Log( "Can't find type: " + graphType );
							Debug.Log( "Have type: " + type );
							graphType = type;
						}
						CheckAssignable( type, graphType );
					}
					else
					{
						graphType = type;
					}

					// Uses the same interface-name test as WriteClass, on the resolved type, so
					// both take the same branch.
					Type serialType   = graphType.GetInterface( "ISerializable" );
					if( serialType != null )
					{
						SerializationInfo info = new SerializationInfo( graphType, new FormatterConverter() );
						
						int numValues = ReadInt32();
						for( int i = 0 ; i < numValues ; ++i )
						{
							string name = ReadString();
							Type infoType = ReadRuntimeTypeHandle();
							object val = ReadType( infoType );
							info.AddValue( name, val, infoType );
						}
						
						//Call our special constructor
						if( numValues > 0 )
						{
							// With at least one entry, the (SerializationInfo, StreamingContext)
							// constructor of any visibility builds the object. If GetObjectData
							// added no entries, this constructor is not called: the object is
							// created through the parameterless path below, and the empty info is
							// discarded.
							if( graphType.GetConstructor( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[2] { typeof(SerializationInfo), typeof(StreamingContext) }, null ) != null )
							{
								graph = graphType.GetConstructor( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[2] { typeof(SerializationInfo), typeof(StreamingContext) }, null ).Invoke( new object[2] { info, _context } );
							}
							else
							{
								throw new SerializationException("Appropriate constructor not found for ISerializable");
							}
						}
						else
						{
							//If there is a constructor with no arguments, invoke it to prevent non-null-initialized references from starting as null.
							if( graphType.GetConstructor( Type.EmptyTypes ) != null )
							{
								// A public parameterless constructor runs when present. Otherwise
								// the object starts with all fields zero or null.
								graph = Activator.CreateInstance( graphType );
							}
							else
							{
								//Otherwise create it without the constructor
								graph = FormatterServices.GetUninitializedObject( graphType );
							}
						}
					}
					else
					{
						//If there is a constructor with no arguments, invoke it to prevent non-null-initialized references from starting as null.
						if( graphType.GetConstructor( Type.EmptyTypes ) != null )
						{
							graph = Activator.CreateInstance( graphType );
						}
						else
						{
							//Otherwise create it without the constructor
							graph = FormatterServices.GetUninitializedObject( graphType );
						}
						
						//Invoke OnDeserializing attributed callbacks
						{
							// OnDeserializing runs only on this field-by-field path, after
							// creation and before any field is set. OnDeserialized below runs on
							// both paths.
							MethodInfo[] minfos = graphType.GetMethods( BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
							
							foreach( MethodInfo minfo in minfos )
							{
								object[] attributes = minfo.GetCustomAttributes( typeof(OnDeserializingAttribute), false );
								foreach( object attribute in attributes )
								{
									minfo.Invoke( graph, new object[1] { _context } );
								}
							}
						}
						
						// Same flags as WriteClass, so fields line up by position. A field with a
						// non-serializable type keeps its initial value here, while the writer
						// threw for such a field.
						FieldInfo[] finfos = graphType.GetFields( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
						for( int i = 0 ; i < finfos.Length ; ++i )
						{
							if( finfos[i].IsNotSerialized == false && finfos[i].FieldType.IsSerializable )
							{
								finfos[i].SetValue( graph, ReadType( finfos[i].FieldType ) );
							}
						}
					}
					
					//Invoke OnDeserialized attributed callbacks
					{
						MethodInfo[] minfos = graphType.GetMethods( BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
						
						foreach( MethodInfo minfo in minfos )
						{
							object[] attributes = minfo.GetCustomAttributes( typeof(OnDeserializedAttribute), false );
							foreach( object attribute in attributes )
							{
								minfo.Invoke( graph, new object[1] { _context } );
							}
						}
					}
					
					// Queued after OnDeserialized and after all its fields were read, so objects
					// nested inside this one are already ahead of it in the fixup list.
					Type interfaceType = graphType.GetInterface( "IDeserializationCallback" );
					if( interfaceType != null && graph != null )
					{
						_fixupList.Add( graph );
					}
				}
			}
			else
			{
				throw new SerializationException("Cannot serialize type " + type.ToString() );
			}
			
			return graph;
		}

		/// <summary>
		/// Mirrors WriteGenericType. If the type or any argument is not serializable, nothing is
		/// read and null is returned.
		/// </summary>
		protected virtual object ReadGenericType( Type type )
		{
			object graph = null;
			
			Type[] classArgs = type.GetGenericArguments();
			
			bool serializable = type.IsSerializable;
			for( int i = 0 ; i < classArgs.Length ; ++i )
			{
				serializable &= classArgs[i].IsSerializable;
			}
			
			if( serializable )
			{
				if( ReadBoolean() )
				{
					if( type.GetGenericTypeDefinition() == typeof( System.Collections.Generic.List<> ) )
					{
						// Uses List<T>'s parameterless constructor, then calls Add by reflection
						// for each item. The long loop index keeps a count above int.MaxValue from
						// wrapping the counter.
						graph = Activator.CreateInstance( type );
						
						uint count = ReadUInt32();
						for( long i = 0 ; i < (long) count ; ++i )
						{
							object item = ReadType( classArgs[0] );
							type.InvokeMember( "Add", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, graph, new object[] { item } );
						}
					}
					else if( type.GetGenericTypeDefinition() == typeof( System.Collections.Generic.Dictionary<,> ) || type.GetGenericTypeDefinition() == typeof( System.Collections.Generic.SortedDictionary<,> ) )
					{
						graph = Activator.CreateInstance( type );
						
						uint count = ReadUInt32();
						
						for( long i = 0 ; i < (long) count ; ++i )
						{
							object key = ReadType( classArgs[0] );
							object val = ReadType( classArgs[1] );
							// Add on either dictionary type throws on a duplicate key, and
							// InvokeMember surfaces this wrapped in a TargetInvocationException.
							type.InvokeMember( "Add", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, graph, new object[2] { key, val } );
						}
					}
					else if( type.GetGenericTypeDefinition() == typeof( Nullable<> ) )
					{
						// Returns a boxed T, or null, which FieldInfo.SetValue accepts for a
						// Nullable<T> field.
						graph = ReadType( classArgs[0] );
					}
					else if( type.IsValueType )
					{
						graph = ReadStruct( type );
					}
					else
					{
						graph = ReadClass( type );
					}
				}
			}
			return graph;
		}
		
		/// <summary>
		/// Mirrors WriteValueType, with each primitive read at the width its writer used.
		/// </summary>
		protected virtual object ReadValueType( Type type )
		{
			if( type == typeof( string ) )
			{
				return ReadString();
			}
			else if( type == typeof( float ) )
			{
				return ReadSingle();
			}
			else if( type == typeof( double ) )
			{
				return ReadDouble();
			}
			else if( type == typeof( byte ) )
			{
				return ReadByte();
			}
			else if( type == typeof( sbyte ) )
			{
				return ReadSByte();
			}
			else if( type == typeof( bool ) )
			{
				return ReadBoolean();
			}
			else if( type == typeof( short ) )
			{
				return ReadInt16();
			}
			else if( type == typeof( ushort ) )
			{
				return ReadUInt16();
			}
			else if( type == typeof( int ) )
			{
				return ReadInt32();
			}
			else if( type == typeof( uint ) )
			{
				return ReadUInt32();
			}
			else if( type == typeof( long ) )
			{
				return ReadInt64();
			}
			else if( type == typeof( ulong ) )
			{
				return ReadUInt64();
			}
			else if( type.IsEnum )
			{
				return ReadEnum( type );
			}
			else
			{
				return ReadStruct( type );
			}
		}
		
		/// <summary>
		/// Reads the layout WriteStruct wrote: no presence flag, just the same-type flag and an
		/// optional type name. A non-serializable declared type returns null without reading.
		/// </summary>
		protected virtual object ReadStruct( Type type )
		{
			object graph = null;
			
			if( type.IsSerializable )
			{
				Type graphType = null;
				if( !ReadBoolean() )
				{
					graphType = ReadRuntimeTypeHandle();
					if( graphType == null )
					{
						graphType = type;
					}
					CheckAssignable( type, graphType );
				}
				else
				{
					graphType = type;
				}
				
				// The struct is created boxed with every field zero and no constructor run.
				// FieldInfo.SetValue below changes that box, which is what the method returns.
				graph = FormatterServices.GetUninitializedObject( graphType );
				
				FieldInfo[] finfos = graphType.GetFields( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
	
				for( int i = 0 ; i < finfos.Length ; ++i )
				{
					if( finfos[i].IsNotSerialized == false && finfos[i].FieldType.IsSerializable )
					{
						finfos[i].SetValue( graph, ReadType( finfos[i].FieldType ) );
					}
				}
				
				return graph;
			}
			
			return null;
		}
		
		protected virtual object ReadEnum( Type type )
		{
			if( type.IsSerializable )
			{
				Type underlyingType = Enum.GetUnderlyingType( type );
				
				// Enum.ToObject turns the boxed underlying value into a boxed enum of the declared
				// type.
				return Enum.ToObject( type, ReadValueType( underlyingType ) );
			}
			return null;
		}
		
		protected string ReadString()
		{
			uint size = ReadUInt32();
			// The null marker from WriteString. Any other value is taken as the byte count and
			// sizes the buffer directly.
			if( size == uint.MaxValue )
			{
				return null;
			}

			byte[] strBytes = new byte[ (long) size ];

			_stream.Read( strBytes, 0, strBytes.Length );

			return System.Text.Encoding.UTF8.GetString( strBytes );
		}

		protected uint ReadUInt32()
		{
			byte[] bytes = new byte[4];
			_stream.Read( bytes, 0, 4 );

			// Decoded in the machine's byte order, the same way WriteUInt32 encoded it.
			return BitConverter.ToUInt32( bytes, 0 );
		}
		
		protected float ReadSingle()
		{
			byte[] bytes = new byte[4];
			_stream.Read( bytes, 0, 4 );

			return BitConverter.ToSingle( bytes, 0 );
		}
		
		protected double ReadDouble()
		{
			byte[] bytes = new byte[8];
			_stream.Read( bytes, 0, 8 );

			return BitConverter.ToDouble( bytes, 0 );
		}
		
		protected byte ReadByte()
		{
			byte[] bytes = new byte[1];
			_stream.Read( bytes, 0, 1 );

			return bytes[0];
		}
		
		protected sbyte ReadSByte()
		{
			// Two bytes are consumed to match WriteSByte's widened short, and only the first byte
			// is kept.
			byte[] bytes = new byte[2];
			_stream.Read( bytes, 0, 2 );

			return (sbyte) bytes[0];
		}
		
		protected bool ReadBoolean()
		{
			byte[] bytes = new byte[1];
			_stream.Read( bytes, 0, 1 );

			// BitConverter.ToBoolean treats any nonzero byte as true.
			return BitConverter.ToBoolean( bytes, 0 );
		}
		
		protected ushort ReadUInt16()
		{
			byte[] bytes = new byte[2];
			_stream.Read( bytes, 0, 2 );

			return BitConverter.ToUInt16( bytes, 0 );
		}
		
		protected short ReadInt16()
		{
			byte[] bytes = new byte[2];
			_stream.Read( bytes, 0, 2 );

			return BitConverter.ToInt16( bytes, 0 );
		}
		
		protected int ReadInt32()
		{
			byte[] bytes = new byte[4];
			_stream.Read( bytes, 0, 4 );

			return BitConverter.ToInt32( bytes, 0 );
		}
		
		protected ulong ReadUInt64()
		{
			byte[] bytes = new byte[8];
			_stream.Read( bytes, 0, 8 );

			return BitConverter.ToUInt64( bytes, 0 );
		}
		
		protected long ReadInt64()
		{
			byte[] bytes = new byte[8];
			_stream.Read( bytes, 0, 8 );

			return BitConverter.ToInt64( bytes, 0 );
		}
	}
}
