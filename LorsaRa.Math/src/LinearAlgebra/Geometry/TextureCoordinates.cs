/*
 * Holds a texture's U and V ranges, 0 to 1 by default, and resizes one range within 0 to 1.
 * Serialize writes the four bounds by name, and the nested Activator reads them back into a new
 * object.
 */
using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public class TextureCoordinates :
		ISerializable
	{
		public TextureCoordinates()
		{
			UMax = 1;
			VMax = 1;
		}


		#region Fields and Properties

		public double UMin
		{
			get;
			set;
		}


		public double UMax
		{
			get;
			set;
		}


		public double VMin
		{
			get;
			set;
		}


		public double VMax
		{
			get;
			set;
		}

		#endregion


		/// <summary>
		/// A positive change widens the range from the chosen end and moves any overflow past 0 or
		/// 1 onto the other end. A negative change narrows it from that end until min meets max.
		/// Example: min 0.2, max 0.8, change 0.3, minFirst gives min 0, max 0.9.
		/// </summary>
		public static void Recompute( double change, ref double min, ref double max, bool minFirst )
		{
			if( change > 0 )
			{
				if( minFirst ) // outwards
				{
					      min -= change;

					if( min < 0 )
					{
						// change keeps the negative overflow, so subtracting it raises max.
						change = min;
						      min = 0;
					}
					else
						change = 0;

					      max -= change;

					if( max > 1 )
						      max = 1;
				}
				else
				{
					      max += change;

					if( max > 1 )
					{
						change = 1 - max;
						      max = 1;
					}
					else
						change = 0;

					      min += change;
					
					if( min < 0 )
						      min = 0;
				}
			}
			else if( change < 0 ) // inwards
			{
				if( minFirst )
				{
					        // change is negative here, so min rises.
					        min -= change;

					if( min > max )
						        min = max;
				}
				else
				{
					      max += change;
					
					if( max < min )
						      max = min;
				}
			}
		}


		#region ISerializable Members

		public void Serialize( ISerializationData data )
		{
			data.Add( UMin, "UMin", SerializationType.ValueType );
			data.Add( UMax, "UMax", SerializationType.ValueType );
			data.Add( VMin, "VMin", SerializationType.ValueType );
			data.Add( VMax, "VMax", SerializationType.ValueType );
		}


		public class Activator :
			IObjectActivator
		{
			#region IObjectActivator Members

			public bool CanFillProperties
			{
				get
				{
					return( false );
				}
			}


			public object CreateObject( IDeserializationData data )
			{
				return( new TextureCoordinates()
				{
					UMin = data.GetPropertyValue( "UMin", 0.0 ),
					UMax = data.GetPropertyValue( "UMax", 0.0 ),
					VMin = data.GetPropertyValue( "VMin", 0.0 ),
					VMax = data.GetPropertyValue( "VMax", 0.0 ),
				} );
			}


			public void FillProperties( IDeserializationData data, object item )
			{
				throw( new NotSupportedException( "TextureCoordinates.FillProperties()" ) );
			}

			#endregion
		}
		#endregion
	}
}
