using System;
using System.Drawing;
using System.Data;
using System.Collections;

namespace Modulus
{
	/// <summary>
	/// Draws a small thumbnail of one well's kinetic readings on a log10 scale. Its size depends on
	/// the plate's column count.
	/// </summary>
	internal class WellGraph
	{
		Protocol protocol;
		int wellIndex;
		Color backColor;
		DataSet protocolDS;
		float pointsRatio;
		int lastPixelIndex;

		const int imageWidth = 46;
		const int imageHeight = 25;

		/// <summary>
		/// Fewer plate columns give wider thumbnails. For example, 8 columns give 46 + 23 = 69 px.
		/// Unknown column counts fall back to 46 px.
		/// </summary>
		public int ImageWidth
		{
			get
			{
				switch (protocol.PlateColumns)
				{
					case 3:
						return 4 * imageWidth;
					case 4:
						return 3 * imageWidth;
					case 6:
						return 2 * imageWidth;
					case 8:
						return imageWidth + imageWidth/2;
					case 12:
						return imageWidth;
					default:
						return imageWidth;
				}
			}
		}

		/// <summary>
		/// Integer division applies here: with 4 columns the height is 75 - 8 = 67 px.
		/// </summary>
		public int ImageHeight
		{
			get 
			{
				switch (protocol.PlateColumns)
				{
					case 3:
						return 4 * imageHeight;
					case 4:
						return 3 * imageHeight - imageHeight/3;
					case 6:
						return 2 * imageHeight;
					case 8:
						return imageHeight + imageHeight/3;
					case 12:
						return imageHeight;
					default:
						return imageHeight;
				}
			}
		}


		public WellGraph(Protocol protocol, int index, Color graphBackColor, int runIndex)
		{
			this.protocol = protocol;
			wellIndex = index;
			backColor = graphBackColor;
			protocolDS = protocol.GetDataSet();
			
			if (protocol.MultiplexProtocolList.Count == 0)
			{
				pointsRatio = (float) protocol.KineticCount / (float) ImageWidth;
			}
			else
			{
				pointsRatio = (float) ((MultiplexProtocol) protocol.MultiplexProtocolList[runIndex]).kineticCount / (float) ImageWidth;
			}
            
			// pointsRatio is the number of readings per pixel column. It is clamped to at least 1,
			// so a short run is never stretched. For example, 138 readings on 46 px give 3, while
			// 20 readings give 1 and fill only 20 columns.
			pointsRatio = Math.Max(1.0f, pointsRatio);
		}

		Bitmap image;

		public Bitmap Image
		{
			get {return image;}
		}
		
		public bool UpdateImage(int runIndex)
		{
			int x;
			float value, offset, lowRes, highRes;
			float lastOffset = 0.0f;
			float maxOffset = float.MinValue;
			float minOffset = float.MaxValue;
			float[] offsets = new float[ImageWidth];
			int imageWidth;
			
			Color lineColor = System.Drawing.Color.Blue;

			// Calculate the image data first to make sure that the data is fully collected
			// before we actually start plotting the image
			for (imageWidth = 0; imageWidth < ImageWidth; imageWidth++)
			{
				if (!CalcPlotY(runIndex, imageWidth, out value))
				{
					break;
				}

				offsets[imageWidth] = value;
				minOffset = Math.Min(minOffset, value);
				maxOffset = Math.Max(maxOffset, value);
			}

			// The local imageWidth shadows the constant of the same name and here holds the count
			// of columns that have data. The image is redrawn only when more columns have data
			// than at the last draw.
			if (imageWidth <= lastPixelIndex && image != null)
			{
				return false;		// no new data: the image drawn last stays
			}

			Pen pen = new Pen(lineColor);
			// create a new image
			if (image != null)
				image.Dispose();
			image = new System.Drawing.Bitmap(ImageWidth, ImageHeight);
			Graphics graphics = Graphics.FromImage(image);
		
			graphics.Clear(backColor);
			lastPixelIndex = imageWidth;	// uses the first data point
			float range = maxOffset - minOffset;
		
			// The range is at least 2 log10 units (a factor of 100), so nearly flat data is not
			// stretched to the full height.
			if (range < 2.0f)
			{
				range = 2.0f;
			}
		
			for (int index = 0; index < imageWidth; index++)
			{
				// Maps a value to 1 .. ImageHeight - 0.1 measured from the bottom. The minimum
				// gives 1 and the maximum gives ImageHeight - 0.1.
				offset = 1 + ((offsets[index] - minOffset) / range) * (ImageHeight - 1.1f);

				if (index > 0)
				{
					// Neighbouring points more than one pixel apart are joined by a vertical line.
					// The line is drawn in the column of the higher point: the current column when
					// rising, the previous one when falling.
					if (Math.Abs(offset - lastOffset) > 1)
					{
						if (offset >= lastOffset)
						{
							lowRes = ImageHeight - lastOffset;
							highRes = ImageHeight - offset;
							x = index;
						}
						else
						{
							lowRes = ImageHeight - offset;
							highRes = ImageHeight - lastOffset;
							x = index - 1;
						}

						int top = (int) Math.Floor(highRes);
						int bottom = (int) Math.Floor(lowRes) - 1;

                        graphics.DrawLine(pen, x, top, x, bottom);
					}
				}

				float projY = ImageHeight - offset;
                projY = (float) Math.Floor(projY);

				// Because offset lies between 1 and ImageHeight - 0.1, projY lies between 0 and
				// ImageHeight - 1, which keeps it inside the bitmap.
				image.SetPixel(index, (int)projY, lineColor);

				lastOffset = offset;
			}

			pen.Dispose();
			graphics.Dispose();
			
			return true;
		}

		/// <summary>
		/// Returns false when the run has no result for this well, or when the reading for this
		/// pixel has not been collected yet.
		/// </summary>
		private bool CalcPlotY(int runIndex, int index, out float plotY)
		{
			ArrayList resultsList = protocol.GetResultList();
			plotY = 0;

			// check results for this run and well exist
			if (wellIndex + runIndex < resultsList.Count)
			{
				// map this run and well to index on a combined results list for all runs
				int resultsIndex = protocol.MapToResultsList(runIndex) + wellIndex;
				// list can have null entries for failed runs, but we check this before this we get here
				float[] results = (float[]) resultsList[resultsIndex];
				//map this xaxis index to the nearest preceeding index on the shorter resuslts tables
				int dataIndex = (int) (index * pointsRatio);
				// test again to make sure data has been collected for this datapoint
				if (dataIndex < results[0])
				{
					// results[0] holds the number of readings collected so far. The readings
					// themselves start at index 1.
					double kineticValue = results[dataIndex+1];
					// replace values below 1 with 1, so we can plot these data on a log graph
					kineticValue = Math.Max(1.0, kineticValue);
					plotY = (float) Math.Log10(kineticValue);

					return true;
				}
			}

			return false;
		}
	}
}
