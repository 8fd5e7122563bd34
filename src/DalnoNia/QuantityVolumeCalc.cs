/*
 * Static helpers clear and delete native volume-calculation visualizations. Private pairs write a
 * UInt32 or a double as bytes onto a list, or read one back from an array while moving a shared
 * index forward, so consecutive reads walk a buffer in order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalnoNia
{
	public class QuantityVolumeCalc
	{
		// must increment this if any changes are made, which would break backwards compatability
		private static UInt32 VisualizationBinaryVersion = 3;

		public delegate void AddResult(QuantityVolumeResult elem);

		public static AddResult addResult;

		public static void ClearVisualizations()
		{
			GardevikLib.QuantityVolumeCalc_ClearVisualizations();
			GardevikLib.QuantityVolumeCalc_ClearOutOfDateVisualizations();
		}

		public static unsafe void DeleteVisualization(IntPtr visualization)
		{
			// A zero IntPtr becomes a null pointer, and then nothing is removed or deleted.
			GardevikLib.VolumeCalculationVisualization* viz = (GardevikLib.VolumeCalculationVisualization*)visualization.ToPointer();
			if (viz != null)
			{
				// Removal comes before deletion, so the visualization is unregistered while it
				// still exists.
				GardevikLib.QuantityVolumeCalc_VisualizationRemove(viz);
				GardevikLib.QuantityVolumeCalc_DeleteVisualization(viz);
			}
		}

		private static void UInt32ToBytes(List<byte>  bytes, UInt32  value)
		{
			bytes.AddRange(BitConverter.GetBytes(value));
		}

		/// <summary>
		/// Reads four bytes at *byteIndex in the machine's byte order and moves the index forward
		/// by 4; for example, an index of 8 reads bytes 8 to 11 and leaves 12.
		/// </summary>
		private static unsafe UInt32 UInt32FromBytes(byte[]  bytes, int*  byteIndex)
		{
			UInt32 val = BitConverter.ToUInt32(bytes, *byteIndex);
			*byteIndex += sizeof(UInt32);
			return val;
		}

		private static void DoubleToBytes(List<byte>  bytes, double  value)
		{
			bytes.AddRange(BitConverter.GetBytes(value));
		}

		/// <summary>
		/// Same pattern for eight bytes: an index of 12 reads bytes 12 to 19 and leaves 20.
		/// </summary>
		private static unsafe double DoubleFromBytes(byte[] bytes, int* byteIndex)
		{
			double val = BitConverter.ToDouble(bytes, *byteIndex);
			*byteIndex += sizeof(double);
			return val;
		}
	}
}
