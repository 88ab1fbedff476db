using System;

namespace Welderix.Util
{
	/// <summary>
	/// Wraps an enumeration type U in a class. This allows U to be 'inherited' from, and
	/// for use of operators equal to and not equal to.
	/// </summary>
	/// <typeparam name="U">The capital enum to wrap.</typeparam>
	public class GenericEnum<U> where U : struct, IConvertible, IComparable, IFormattable
	{
		/// <summary>
		/// The enum to wrap.
		/// </summary>
		protected U _value;

		/// <summary>
		/// Initializes a new instance of GenericEnum, 'with a None value'.
		/// </summary>
		public GenericEnum ()
		{
			_value = Operator.None;
		}

		/// <summary>
		/// Initializes a new instance of GenericEnum constructed from the given value.
		/// </summary>
		/// <param name="val">A capital enum.</param>
		public GenericEnum (U val)
		{
			_value = val;
		}

		/// <summary>
		/// Gets or sets the whole contained enum.
		/// </summary>
		/// <value>The value internal capital enum.</value>
		public U Value {
			get { return _value;}
			set { _value = value;}
		}

		/// <summary>
		/// Performs an implicit conversion from enum to GenericEnum.
		/// </summary>
		/// <param name="src">An instance of the capital enum.</param>
		public static implicit operator GenericEnum<U> (U src)
		{
			return new GenericEnum<U> (src);
		}
	
		/// <summary> 
		/// Returns an instance of the capital enum, with the value
		/// for None.
		/// </summary>
		public static U None () {
			return Operator.None;
		}
	
		/// <summary>
		/// Determines whether one value is equal to another.
		/// </summary>
		public static bool operator == (GenericEnum<U> one, GenericEnum<U> other)
		{ 
			// Neither operand may be null; both are dereferenced. Comparison is by contained
			// value, not by reference.
			return Operator.Equal(one._value, other._value);
		}
		
		/// <summary>
		/// Determines whether one value is not equal to another.
		/// </summary>
		public static bool operator != (GenericEnum<U> one, GenericEnum<U> other)
		{	
			return !(Operator.Equal(one._value, other._value));
		}
		
		/// <summary>
		/// Determines whether a value and an enum are equal.
		/// </summary>
		public static bool operator == (GenericEnum<U> one, U other)
		{ 
			// Wrapping the raw value reuses the wrapper-to-wrapper comparison, so all overloads
			// agree.
			return one == (GenericEnum<U>)other;
		}
		
		/// <summary>
		/// Determines whether a value and an enum are not equal.
		/// </summary>
		public static bool operator != (GenericEnum<U> one, U other)
		{	
			return one != (GenericEnum<U>)other;
		}
		
		/// <summary>
		/// Determines whether an enum and a value are equal.
		/// </summary>
		public static bool operator == (U other, GenericEnum<U> one)
		{ 
			return (GenericEnum<U>)other == one;
		}
		
		/// <summary>
		/// Determines whether an enum and a value are not equal.
		/// </summary>
		public static bool operator != (U other, GenericEnum<U> one)
		{	
			return (GenericEnum<U>)other != one;
		}
		
		/// <summary>
		/// Determines whether the specified object is a GenericEnum
		/// holding the same value as the current one.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A null argument fails the type test and gives false; a subclass instance is compared
			// by value.
			if(obj is GenericEnum<U>)
				return (GenericEnum<U>)obj == this;
			else
				return false;
		}
		
		/// <summary>
		/// Serves as a hash function for a GenericEnum.
		/// </summary>
		public override int GetHashCode ()
		{
			// Equal values give equal hashes. Changing Value while the wrapper is a key in a
			// hashed collection changes its hash.
			return _value.GetHashCode();
		}
		
		/// <summary>
		/// Returns the name of the contained value.
		/// </summary>
		public override string ToString ()
		{
			// An enum value with no named member prints as its number.
			return _value.ToString();
		}
	
		/// <summary>
		/// Provides an alias for the type parameter U.
		/// </summary>
		protected static class Operator
		{
			private static readonly U none;
			
			/// <summary>
			/// Gets None member of U.
			/// </summary>
			public static U None {
				get { return none;}
			}
			
			/// <summary>
			/// Determines whether one value is equal to another.
			/// </summary>
			public static bool Equal(U val1, U val2)
			{
				// Equals is used because == is not available on an unconstrained struct type
				// parameter.
				return val1.Equals(val2);
			}

			static Operator ()
			{
				// None is the all-zero value of U; for an enum this is 0 even when no member is
				// named 0.
				none = default(U);
			}
	    }
	}
}
