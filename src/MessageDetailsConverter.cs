/*
 * Turns a message's text dump into a FlowDocument with one paragraph per line, tinting lines whose
 * values look suspect. values[0] is the dump. values[1] to values[3] are discontinuity strings; if
 * they contain PingNumber, TimeSince1970 or MessageSource, the matching lines are tinted. The
 * message kind is picked by marker substrings in the dump. For sonar and bathy status dumps, a hex
 * validity flag is read first, then each line is tested against it. Every line starts white and
 * later matching checks overwrite its colour.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Documents;

namespace JSFFileViewer
{
	/// <summary>
	/// The attribute only documents the types for tools; it does not constrain the multi-binding.
	/// </summary>
	[ValueConversion(typeof(object), typeof(FlowDocument))]
	public class MessageDetailsConverter : IMultiValueConverter
	{
		/// <summary>
		/// Indexing assumes at least four values; entries that are not strings become null through
		/// 'as' and count as no discontinuity.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Func<string, string, string, string> GetNumberString;
			ushort validityFlag;

			FlowDocument doc = new FlowDocument();

            string details = values[0] as string;

            string pingDiscontinuity = values[1] as string;

            // A plain substring test, so any text mentioning PingNumber turns the flag on.
            var isPingNumberDiscontinuous = (!string.IsNullOrWhiteSpace(pingDiscontinuity) && pingDiscontinuity.Contains("PingNumber"));

            string timeDiscontinuityBySS = values[2] as string;

            var isTimeDiscontinuousBySS = (!string.IsNullOrWhiteSpace(timeDiscontinuityBySS) && timeDiscontinuityBySS.Contains("TimeSince1970"));

            string timeDiscontinuityBySrc = values[3] as string;

            var isTimeDiscontinuousBySrc = (!string.IsNullOrWhiteSpace(timeDiscontinuityBySrc) && timeDiscontinuityBySrc.Contains("MessageSource"));

            // Null or empty details skip everything and return an empty document.
            if (!string.IsNullOrEmpty(details))
			{
				using (StringReader sr = new StringReader(details))
				{
					// The flag starts at 0 and stays 0 if its prefix is missing or fails to parse,
					// so every flag-guarded line then turns yellow.
					validityFlag = 0;

					// Kinds are found anywhere in the whole dump; in the line loop, bathy is
					// tested before sonar and sonar before status, so only one branch runs.
					bool isBathy = details.Contains("BATHYMETRIC_MESSAGE_DATA");
					bool isSonar = details.Contains("SONAR_MESSAGE_DATA");
					bool isBathyStatus = details.Contains("BATHYMETRIC_MESSAGE_STATUS");

					// Returns the text after the first prefix up to the next delimiter, or empty
					// if either is missing or nothing lies between. Example: "Heading : 1234 deg"
					// with prefix "Heading : " and delimiter " " gives ind 10, end 14, result
					// "1234".
					GetNumberString = delegate(string source, string prefix, string delimiter)
					{
						string result = string.Empty;
						int ind = source.IndexOf(prefix);
						if (ind >= 0)
						{
							ind += prefix.Length;
							int end = source.IndexOf(delimiter, ind);
							if (end > ind)
							{
								result = source.Substring(ind, end - ind);
							}
						}

						return result;
					};

					// Reads hex digits after the prefix up to the line end, e.g. "ValidityFlags :
					// 0x4F7F" gives 0x4F7F; bad or too-long hex is logged and the flag keeps 0.
					Action<string> FindDataValidityFlag = delegate (string prefix)
					{
						string str = GetNumberString(details, prefix, Environment.NewLine);
						if (!string.IsNullOrWhiteSpace(str))
						{
							try
							{
								validityFlag = ushort.Parse(str, System.Globalization.NumberStyles.HexNumber);
							}
							catch
							{
								MainViewModel.AddLogRecord("Invalid Validity Flag: " + prefix + " " + str);
							}
						}
					};

					if (isSonar)
					{
						FindDataValidityFlag("ValidityFlags : 0x");
					}
					if (isBathyStatus)
					{
						FindDataValidityFlag("Valid Flags: 0x");
					}

					// These helpers cut the first prefix.Length characters, so they expect the
					// line to begin with the prefix; a failed TryParse yields 0. The ushort parse
					// turns negatives or values above 65535 into 0.
					Func<string, string, int> getNumberIntValue = delegate(string line, string prefix)
					{
						ushort uValue = 0;
						ushort.TryParse(line.Substring(prefix.Length), out uValue);
						return uValue;
					};

					Func<string, string, int> getNumberValue = delegate(string line, string prefix)
					{
						int value = 0;
						int.TryParse(line.Substring(prefix.Length), out value);
						return value;
					};

					Func<string, string, short> getShortValue = delegate(string line, string prefix)
					{
						short value = 0;
						short.TryParse(line.Substring(prefix.Length), out value);
						return value;
					};

					String line;

					// Each line becomes a white paragraph; the checks below may repaint it, and
					// the last matching check wins.
					while ((line = sr.ReadLine()) != null)
					{
						Paragraph para = null;

						para = new Paragraph(new Run(line));
						para.Background = new SolidColorBrush(Colors.White);

						if (line.Contains("TimeSince1970 : "))
						{
                            if (isTimeDiscontinuousBySS)
                            {
                                para.Background = new SolidColorBrush(Colors.Red);
                            }
                        }

						if (line.Contains("PingNumber : "))
						{
                            if (isPingNumberDiscontinuous)
                            {
                                para.Background = new SolidColorBrush(Colors.Red);
                            }
                        }

						if (line.Contains("MessageSource : "))
						{
                            if (isTimeDiscontinuousBySrc)
                            {
                                para.Background = new SolidColorBrush(Color.FromRgb(255, 190, 0));
                            }
                        }

                        // A bathy sample count that is zero or unparsable is painted red.
                        if (isBathy)
						{
							if (line.Contains("NumberOfSamples : ") && (getNumberIntValue(line, "NumberOfSamples : ") == 0))
							{
								para.Background = new SolidColorBrush(Colors.Red);
							}
						}
						else if (isSonar)
						{
							//Validity Data bitfield -
							//	Bit 0: 0 => GPS_POSITION is not meaningful.
							//	Bit 1: 0 => NMEA_COURSE is not meaningful
							//	Bit 2: 0 => NMEA_SPEED is not meaningful
							//	Bit 3: 0 => HEADING is not meaningful
							//	Bit 4: 0 => PRESSURE is not meaningful.
							//	Bit 5: 0 => PITCH and ROLL are not meaningful
							//	Bit 6: 0 => ALTITUDE is not meaningful.
							//	Bit 8: 0 => TEMPERATURE is not meaningful
							//	Bit 9: 0 => DEPTH IS NOT defined
							//	Bit 10: 0 => ANNOTATION IS NOT defined
							//	Bit 11: 0 => CABLE_OUT IS NOT meaningful
							//	Bit 12: 0 => KP IS NOT meaningful.
							//	Bit 14: 0 =>  SOUND SPEED NOT meaningful

							if ((line.Contains("GroupCoordX :") | (line.Contains("GroupCoordY :"))))
							{
								// Bit 0 clear means position is unavailable (yellow); otherwise a
								// zero coordinate is red. Both prefixes have the same length, so
								// each call reads the current line's number.
								if ((validityFlag & 1) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
								else
								{
									if ((getNumberValue(line, "GroupCoordX :") == 0) || (getNumberValue(line, "GroupCoordY :") == 0))
									{
										para.Background = new SolidColorBrush(Colors.Red);
									}
								}
							}

							if (line.Contains("NMEACourse :"))
							{
								if ((validityFlag & 2) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("NMEASpeed :"))
							{
								if ((validityFlag & 4) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("Heading :"))
							{
								if ((validityFlag & 8) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
								else
								{
									// The number must be followed by a space; without one, str is
									// empty and the line turns orange, as does a heading of 0.
									string str = GetNumberString(line, "Heading : ", " ");
									ushort value = 0;
									if (string.IsNullOrWhiteSpace(str) || !ushort.TryParse(str, out value) || (value == 0))
										para.Background = new SolidColorBrush(Color.FromRgb(255, 190, 0));

								}
							}

							if (line.Contains("Pressure :"))
							{
								if ((validityFlag & 16) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("Pitch :") || line.Contains("Roll :"))
							{
								if ((validityFlag & 32) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("Altitude :"))
							{
								if ((validityFlag & 64) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("WaterTemperature :"))
							{
								if ((validityFlag & 256) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							// StartDepth lines also contain "Depth :", so they are excluded here.
							if (line.Contains("Depth :") && !line.Contains("StartDepth :"))
							{
								if ((validityFlag & 512) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("Annotation :"))
							{
								if ((validityFlag & 1024) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("CableOut :"))
							{
								if ((validityFlag & 2048) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("KP :"))
							{
								if ((validityFlag & 4096) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("SoundSpeed :"))
							{
								if ((validityFlag & 16384) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("DataFormat : "))
							{
								// Values above 255 turn orange; text that does not fit a short
								// parses as 0 and is left unflagged.
								Int16 dataFormat = getShortValue(line, "DataFormat : ");
								if (dataFormat > 255)
									para.Background = new SolidColorBrush(Color.FromRgb(255, 190, 0));
							}

							// Power below 100, including an unparsable value read as 0, is painted
							// orange.
							if (line.Contains("PulsePower : ") && (getShortValue(line, "PulsePower : ") < 100))
							{
								para.Background = new SolidColorBrush(Color.FromRgb(255, 190, 0));
							}

							if (line.Contains("ADCMax : "))
							{
								Int16 adc = getShortValue(line, "ADCMax : ");
								// Red for 32000 or more or below 10; an unparsable value reads as
								// 0 and so is red.
								if ((adc >= 32000) || (adc < 10))
								{
									para.Background = new SolidColorBrush(Colors.Red);
								}
							}

							// A zero or unparsable sample count is red.
							if (line.Contains("Samples : ") && (getNumberIntValue(line, "Samples : ") == 0))
							{
								para.Background = new SolidColorBrush(Colors.Red);
							}
						}
						else if (isBathyStatus)
						{
							// Bathy status lines test bits 0 to 3 of their own "Valid Flags"
							// value, not the sonar bit layout.
							if (line.Contains("GGAStatus :"))
							{
								if ((validityFlag & 1) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("GGKStatus :"))
							{
								if ((validityFlag & 2) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("Satellites :"))
							{
								if ((validityFlag & 4) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}

							if (line.Contains("DilutionOfPrecision :"))
							{
								if ((validityFlag & 8) == 0)
								{
									para.Background = new SolidColorBrush(Colors.Yellow);
								}
							}
						}

						doc.Blocks.Add(para);

						// The width is set to the same 300 on every line.
						doc.PageWidth = 300;
					}
				}
			}

			// With no details, the document has no blocks.
			return doc;
		}

		/// <summary>
		/// Converting a document back to the bound strings is not supported; null is returned.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
