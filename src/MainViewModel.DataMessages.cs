/*
 * Turns decoded sonar-file records into readable text appended to a caller's StringBuilder, and
 * for bathymetric samples also passes points to the chart. DumpSonarDataMessage reads a record
 * object's public fields by reflection. DumpSituation, DumpBathyData and the flag dumpers read raw
 * byte arrays through BitConverter, at offsets that come either from a running cursor or from
 * Marshal.OffsetOf/SizeOf on a struct type, so the array must start with that struct's layout.
 * Several printed values are widened or refined with bits from other fields (MSB1, LSB1, LSB2), so
 * those fields must be read first. The methods share no state beyond the StringBuilder they append
 * to.
 */
namespace JSFFileViewer
{
  using System;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Threading;
  using Microsoft.Win32;

  /// <summary>
  /// The ViewModel for this application
  /// </summary>
  public partial class MainViewModel : ViewModelBase
  {
    /// <summary>
    /// Writes a title, then a computed summary (date-time, position scaled by CoordUnits, nominal
    /// slant range), then one line per field. The summary's inputs are gathered during the single
    /// field pass and formatted only after it, so the summary can be printed first whatever order
    /// those fields arrive in.
    /// </summary>
    private void DumpSonarDataMessage(StringBuilder stbr, string aTitle, object aObject)
    {
      // calStbr collects the summary and secondStbr the per-field lines; they are joined into stbr
      // only at the end.
      StringBuilder calStbr = new StringBuilder();
      StringBuilder secondStbr = new StringBuilder();
      Type type = aObject.GetType();

      this.DumpTitle(stbr, aTitle);
      string timeStampStr = string.Empty;
      int posX = 0;
      int posY = 0;
      short positionType = 0;
      double timeScaleFactor = 0;
      int samples = 0;
      // The extension words default to 0, so a record lacking them, or listing them after the
      // fields they extend, prints the base values unchanged.
      ushort MSB1 = 0;
      ushort LSB1 = 0;
      ushort LSB2 = 0;

      // GetFields has no guaranteed order, so sorting by metadata token gives a stable order that
      // follows the type's field table. The extension words must come before Samples, SweepLength,
      // SampleInterval, StartFreq, EndFreq, MarkNumber, NMEACourse and NMEASpeed for their bits to
      // be added.
      foreach (FieldInfo fi in type.GetFields().OrderBy(f => f.MetadataToken))
      {
        object value = fi.GetValue(aObject);

        // The captured words are not skipped: they also fall through to the final branch and are
        // passed to DumpReservedData like any other field.
        if (fi.Name == "MSB1")
        {
          MSB1 = ushort.Parse(value.ToString());
        }
        else if (fi.Name == "LSB1")
        {
          LSB1 = ushort.Parse(value.ToString());
        }
        else if (fi.Name == "LSB2")
        {
          LSB2 = ushort.Parse(value.ToString());
        }

        // Timestamp, group coordinates and CoordUnits are only remembered here; they still reach
        // DumpReservedData through the final branch and are reformatted in the summary after the
        // loop.
        if (fi.Name == "TimeSince1970")
        {
          timeStampStr = value.ToString();
        }

        if (fi.Name == "GroupCoordX")
        {
          posX = int.Parse(value.ToString());
        }

        if (fi.Name == "GroupCoordY")
        {
          posY = int.Parse(value.ToString());
        }

        if (fi.Name == "CoordUnits")
        {
          positionType = short.Parse(value.ToString());
        }

        // The source coordinates are left out of the output entirely.
        if (fi.Name == "sourceCoordX" || fi.Name == "sourceCoordY")
        {
          continue;
        }

        if (fi.Name == "CableOut")
        {
          // CableOut is stored in tenths of a metre: 1234 prints as 123.40 m.
          float tmp = float.Parse(value.ToString());
          secondStbr.AppendFormat(fi.Name + " : {0:0.00} {1}\r\n", tmp / 10.0, "m");
        }
        else if (fi.Name == "ValidityFlags")
        {
          // Prints the word in hex, then one indented line for each set bit from 0x0001 to 0x4000;
          // bit 0x8000 gets no line of its own.
          ushort val = ushort.Parse(value.ToString());
          string strVal = val.ToString("X");
          secondStbr.AppendFormat(fi.Name + " : 0x{0}\r\n", strVal);

          if ((val & 0x0001) == 0x0001)
          {
            secondStbr.AppendLine("\tLat Lon or XY valid");
          }

          if ((val & 0x0002) == 0x0002)
          {
            secondStbr.AppendLine("\tCourse Valid");
          }

          if ((val & 0x0004) == 0x0004)
          {
            secondStbr.AppendLine("\tSpeed Valid");
          }

          if ((val & 0x0008) == 0x0008)
          {
            secondStbr.AppendLine("\tHeading Valid");
          }

          if ((val & 0x0010) == 0x0010)
          {
            secondStbr.AppendLine("\tPressure Valid");
          }

          if ((val & 0x0020) == 0x0020)
          {
            secondStbr.AppendLine("\tPitch Roll Valid");
          }

          if ((val & 0x0040) == 0x0040)
          {
            secondStbr.AppendLine("\tAltitude Valid");
          }

          if ((val & 0x0080) == 0x0080)
          {
            secondStbr.AppendLine("\tHeave Valid");
          }

          if ((val & 0x0100) == 0x0100)
          {
            secondStbr.AppendLine("\tWater Temperature Valid");
          }

          if ((val & 0x0200) == 0x0200)
          {
            secondStbr.AppendLine("\tDepth Valid");
          }

          if ((val & 0x0400) == 0x0400)
          {
            secondStbr.AppendLine("\tAnnotation Valid");
          }

          if ((val & 0x0800) == 0x0800)
          {
            secondStbr.AppendLine("\tCable Counter Valid");
          }

          if ((val & 0x1000) == 0x1000)
          {
            secondStbr.AppendLine("\tKP Valid");
          }

          if ((val & 0x2000) == 0x2000)
          {
            secondStbr.AppendLine("\tPosition Interpolated");
          }

          if ((val & 0x4000) == 0x4000)
          {
            secondStbr.AppendLine("\tSound Speed Valid");
          }
        }
        else if (fi.Name == "Samples")
        {
          samples = int.Parse(value.ToString());
          // Bits 8–11 of MSB1, shifted left by 8, become bits 16–19 of the count: MSB1 = 0x0300
          // and a field of 1000 give 0x30000 + 1000 = 197608. The widened count is kept for the
          // slant range.
          int ext = (MSB1 & 0x0000_0F00) << 8;
          samples += ext;
          secondStbr.AppendLine(fi.Name + " : " + samples.ToString());
        }
        else if (fi.Name == "SweepLength")
        {
          double sweepLength = short.Parse(value.ToString());
          // Bits 4–13 of LSB2 add thousandths of a millisecond: 20 with LSB2 = 0x0150 gives 20 +
          // 0x15/1000 = 20.021 ms.
          sweepLength += ((LSB2 & 0x3ff0) >> 4) / 1000.0;
          secondStbr.AppendLine(fi.Name + " : " + sweepLength.ToString() + " ms");
        }
        else if (fi.Name == "SampleInterval")
        {
          timeScaleFactor = int.Parse(value.ToString());
          // The low byte of LSB1 is a 1/256 fraction of a nanosecond: 100 with LSB1 = 0x80 gives
          // 100.5 ns, and the slant range uses this value.
          timeScaleFactor += (LSB1 & 0xff) / 256.0;
          secondStbr.AppendLine(fi.Name + " : " + timeScaleFactor.ToString() + " ns");
        }
        else if (fi.Name == "StartFreq")
        {
          int freq = int.Parse(value.ToString());
          // Bits 0–3 of MSB1 become bits 16–19 of the start frequency: MSB1 = 0x02 and 5000 give
          // 131072 + 5000 = 136072, shown as 1360.72 KHz.
          int moreFreq = (MSB1 & 0x0F) << 16;
          freq += moreFreq;
          secondStbr.AppendLine(fi.Name + " : " + freq.ToString() + " DHz : " + (freq / 100.0).ToString() + " KHz");
        }
        else if (fi.Name == "EndFreq")
        {
          int freq = int.Parse(value.ToString());
          // Bits 4–7 of MSB1, shifted left by 12, land in the same bits 16–19, so EndFreq draws on
          // a different nibble than StartFreq.
          int moreFreq = (MSB1 & 0xF0) << 12;
          freq += moreFreq;
          secondStbr.AppendLine(fi.Name + " : " + freq.ToString() + " DHz : " + (freq / 100.0).ToString() + " KHz");
        }
        else if (fi.Name == "MarkNumber")
        {
          int markNum = int.Parse(value.ToString());
          // The top nibble of MSB1, shifted left by 4, becomes bits 16–19 of the mark number.
          int moreMark = (MSB1 & 0xF000) << 4;
          markNum += moreMark;
          secondStbr.AppendLine(fi.Name + " : " + markNum.ToString());
        }
        else if (fi.Name == "NMEACourse")
        {
          double course = int.Parse(value.ToString());
          // The high byte of LSB1 adds hundredths of a degree: 45 with LSB1 = 0x3200 gives 45 +
          // 50/100 = 45.5 °.
          int moreCourse = (LSB1 & 0xFF00) >> 8;
          course += moreCourse / 100.0;
          secondStbr.AppendLine("Course : " + course.ToString() + " °");
        }
        else if (fi.Name == "NMEASpeed")
        {
          // The field is in tenths of a knot and the low nibble of LSB2 adds hundredths: 52 with
          // LSB2 = 0x0003 gives 5.23 kn.
          double speed = int.Parse(value.ToString()) / 10.0;
          speed += (LSB2 & 0x000F) / 100.0;
          secondStbr.AppendLine("Speed : " + speed.ToString() + " kn");
        }
        else if (fi.Name == "KP")
        {
          float tmp = float.Parse(value.ToString());
          secondStbr.AppendLine(fi.Name + " (km) : " + tmp.ToString());
        }
        else if (fi.Name == "NMEAHour")
        {
          secondStbr.AppendLine("Position Fix Hour : " + value.ToString());
        }
        else if (fi.Name == "NMEAMinutes")
        {
          secondStbr.AppendLine("Position Fix Minutes : " + value.ToString());
        }
        else if (fi.Name == "NMEASeconds")
        {
          secondStbr.AppendLine("Position Fix Seconds : " + value.ToString());
        }
        else if (fi.Name == "NMEADay")
        {
          secondStbr.AppendLine("Position Fix Day : " + value.ToString());
        }
        else if (fi.Name == "NMEAYear")
        {
          secondStbr.AppendLine("Position Fix Year : " + value.ToString());
        }
        else
        {
          // Every other field goes to DumpReservedData with its raw value. For the known names
          // below, unit carries an extra " : converted value and unit" suffix; for any other name
          // it stays empty.
          string unit = string.Empty;

          if (fi.Name == "NMEAantennaeR")
          {
            unit = " : " + (short.Parse(value.ToString()) / 100.0).ToString() + " m";
          }

          if (fi.Name == "NMEAantennaeO")
          {
            unit = " : " + (short.Parse(value.ToString()) / 100.0).ToString() + " m";
          }

          if (fi.Name == "Pressure")
          {
            unit = " : " + (int.Parse(value.ToString()) / 1000.0).ToString() + " psi";
          }

          if (fi.Name == "Depth")
          {
            unit = " : " + (int.Parse(value.ToString()) / 1000.0).ToString() + " m";
          }

          if (fi.Name == "Altitude")
          {
            unit = " : " + (int.Parse(value.ToString()) / 1000.0).ToString() + " m";
          }

          if (fi.Name == "Heading")
          {
            unit = " : " + (ushort.Parse(value.ToString()) / 100.0).ToString() + " °";
          }

          if (fi.Name == "Pitch")
          {
            // Pitch and roll map the signed 16-bit range onto ±180°: 16384 gives 90.0000 and
            // -32768 gives -180.0000.
            unit = " : " + (short.Parse(value.ToString()) / 32768.0 * 180.0).ToString("F4") + " °";
          }

          if (fi.Name == "Roll")
          {
            unit = " : " + (short.Parse(value.ToString()) / 32768.0 * 180.0).ToString("F4") + " °";
          }

          if (fi.Name == "Temperature")
          {
            unit = " : " + (short.Parse(value.ToString()) / 10.0).ToString() + " °C";
          }

          if (fi.Name == "WaterTemperature")
          {
            unit = " : " + (short.Parse(value.ToString()) / 10.0).ToString() + " °C";
          }

          this.DumpReservedData(secondStbr, value, fi, unit);
        }
      }

      // The date-time is built after the loop because it combines the TimeSince1970 text with
      // milliseconds read separately from the record object.
      int milliSecond = this.GetMilliSecond(type, aObject);
      string dateTimeStr;
      this.GetDateTimeString(true, timeStampStr, milliSecond, out dateTimeStr);
      calStbr.Append("Date-Time: " + dateTimeStr + "\r\n");

      // CoordUnits picks the scaling: 1 treats the coordinates as millimetres, 3 as tenths of a
      // metre and 2 as longitude/latitude. Any other value, including 0 when the field is absent,
      // prints them raw.
      switch (positionType)
      {
        case 1:
          calStbr.AppendLine("Position X : " + (posX / 1000.0).ToString() + " m");
          calStbr.AppendLine("Position Y : " + (posY / 1000.0).ToString() + " m");
          break;
        case 2:
          // In case 2, X is longitude and Y latitude, each counted in ten-thousandths of a minute,
          // so 600000 units make a degree: 30900000 gives 51 degrees and 300000 units, printed as
          // "51 : 30.0000".
          Action<string, int> appendDegreesMinutes = (name, nav) =>
      {
        // Math.Abs throws OverflowException on int.MinValue, so that one value is moved up by one
        // before its magnitude is taken.
        if (nav == int.MinValue)
        {
          nav++;
        }

        int rem = Math.Abs(nav);
        // The sign is applied only to the degrees, so -30900000 prints as "-51 : 30.0000".
        int sign = nav < 0 ? -1 : 1;
        int degree = rem / 600000;
        float min = rem % 600000;
        calStbr.AppendLine(name + " : " + string.Format("{0} : {1:00.0000}", degree * sign, min / 10000f));
      };
          appendDegreesMinutes("Longitude", posX);
          appendDegreesMinutes("Latitude", posY);
          break;
        case 3:
          calStbr.AppendLine("Position X : " + (posX / 10.0).ToString() + " m");
          calStbr.AppendLine("Position Y : " + (posY / 10.0).ToString() + " m");
          break;
        default:
          calStbr.AppendLine("GroupCoordX : " + posX.ToString());
          calStbr.AppendLine("GroupCoordY : " + posY.ToString());
          break;
      }

      // Slant range is samples times the sample interval times 750, divided by
      // UnitUtil.SecondsToNanoseconds. It is 0 when either Samples or SampleInterval was missing.
      double slantRange = (samples * timeScaleFactor * 750) / UnitUtil.SecondsToNanoseconds;
      calStbr.AppendLine("Nominal slant range  : " + slantRange.ToString() + " m");

      // The summary block is written before the per-field lines.
      stbr.AppendLine(calStbr.ToString());
      stbr.AppendLine(secondStbr.ToString());
      stbr.AppendLine();
    }

    /// <summary>
    /// Reads a 32-bit entry count at offset, then that many variable-length entries. Each entry
    /// holds a 2-byte id, a 1-byte length counted from the entry's first byte, a source byte, a
    /// 2-byte derivation flag, a 2-byte format code and a payload chosen by that code. An entry
    /// whose length ends before a later part stops early, and the next entry is then read from
    /// wherever the cursor stopped. A count of zero or less writes nothing.
    /// </summary>
    private void DumpSituation(byte[] aData, StringBuilder stbr, short formatNumber, int offset)
    {
      int Nq = BitConverter.ToInt32(aData, offset);
      offset += 4;
      for (int index = Nq; index > 0; index--)
      {
        string spaceLine = "\r\n";
        int CurrOffset = offset;
        ushort IDcode = BitConverter.ToUInt16(aData, offset);
        // Enum.GetName returns null for a value with no named member, so such an id at or below 30
        // prints an empty name.
        string code = Enum.GetName(typeof(Situations), IDcode);

        if (IDcode <= 30)
        {
          stbr.AppendLine("IDcode: " + code);
        }
        else if (IDcode > 30)
        {
          stbr.AppendLine("Incorrect Situtation Id code " + IDcode.ToString() + spaceLine);
        }
        offset += 2;

        byte QNumBytes = aData[offset];
        // CurrOffset becomes the index of the entry's last byte. An entry at 100 with length 6
        // gives 105: after the id and length (cursor 103) the source is read, then (cursor 104)
        // the flag is read, and with the cursor at 106 a source of 0 or 1 ends the entry.
        CurrOffset = CurrOffset + QNumBytes - 1;
        stbr.AppendLine("Bytes: " + QNumBytes.ToString());
        offset += 1;

        // A length too small to reach the source byte ends the entry here.
        if (CurrOffset < offset)
        {
          stbr.AppendLine(spaceLine);
          continue;
        }

        byte QSource = aData[offset];
        stbr.AppendLine("Derivation Source: " + QSource.ToString());
        offset += 1;

        // When no byte lies past the source, the derivation flag is not read.
        if (CurrOffset <= offset)
        {
          stbr.AppendLine(spaceLine);
          continue;
        }

        ushort derivationFlag = 0;
        derivationFlag = BitConverter.ToUInt16(aData, offset);
        stbr.AppendLine("Derivation Flag: " + derivationFlag.ToString());
        offset += 2;

        // Only sources of 0 or 1 stop at the length; for any larger source the format code and
        // payload are read whatever the length byte says.
        if (QSource <= 1 && (CurrOffset <= offset))
        {
          stbr.AppendLine(spaceLine);
          continue;
        }

        ushort dataformatcode = 0;
        dataformatcode = BitConverter.ToUInt16(aData, offset);
        stbr.AppendLine("Data Format Code: " + dataformatcode.ToString());
        offset += 2;


        // Payload size follows the code: 8 bytes for 1, 4 for 2, 16 for 3, 4 and 7, 20 for 5 and
        // 24 for 6. An unknown code consumes nothing after the format code.
        switch (dataformatcode)
        {
          case 1:
            double dVal1 = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Double: " + dVal1.ToString());
            offset += 8;
            break;
          case 2:
            float flVal = BitConverter.ToSingle(aData, offset);
            stbr.AppendLine("Float: " + flVal);
            offset += 4;
            break;
          case 3:
            double lonVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Longitude: " + lonVal.ToString());
            offset += 8;
            double latVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Latitude: " + latVal.ToString());
            offset += 8;
            break;
          case 4:
            double xVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("X: " + xVal.ToString());
            offset += 8;
            double yVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Y: " + yVal.ToString());
            offset += 8;
            break;
          case 5:
            // Code 5 names its two doubles by the file format number: up to 2 they are X and Y,
            // later Northing and Easting, and in both cases a 32-bit zone follows.
            if (formatNumber <= 2)
            {
              double xVal2 = BitConverter.ToDouble(aData, offset);
              stbr.AppendLine("X: " + xVal2.ToString());
              offset += 8;
              double yVal2 = BitConverter.ToDouble(aData, offset);
              stbr.AppendLine("Y: " + yVal2.ToString());
              offset += 8;
            }
            else
            {
              double northingVal = BitConverter.ToDouble(aData, offset);
              stbr.AppendLine("Northing: " + northingVal.ToString());
              offset += 8;
              double eastingVal = BitConverter.ToDouble(aData, offset);
              stbr.AppendLine("Easting: " + eastingVal.ToString());
              offset += 8;
            }

            int zoneVal = BitConverter.ToInt32(aData, offset);
            stbr.AppendLine("Zone: " + zoneVal.ToString());
            offset += 4;
            break;
          case 6:
            double xVal3 = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("X: " + xVal3.ToString());
            offset += 8;
            double yVal3 = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Y: " + yVal3.ToString());
            offset += 8;
            double zVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Z: " + zVal.ToString());
            offset += 8;
            break;
          case 7:
            double rangeVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Range: " + rangeVal.ToString());
            offset += 8;
            double bearingVal = BitConverter.ToDouble(aData, offset);
            stbr.AppendLine("Bearing: " + bearingVal.ToString());
            offset += 8;
            break;
          default:
            stbr.AppendLine("Error Data Format Code is incorrect : " + dataformatcode.ToString());
            break;
        }

        stbr.AppendLine(spaceLine);

      }
    }

    /// <summary>
    /// Reads header values at the offsets the BathymetricDataMessageType layout gives, then decodes
    /// NumOfSamples samples starting right after that header, in a layout picked by format. Each
    /// accepted point is charted through AddNewValueToChart and the per-sample details are logged
    /// to stbr. With zero samples nothing is written, not even the invalid-format line.
    /// </summary>
    private void DumpBathyData(byte[] aData, StringBuilder stbr, byte format, ushort NumOfSamples)
    {
      if (NumOfSamples > 0)
      {
        IntPtr ptr = Marshal.OffsetOf(typeof(BathymetricDataMessageType), "TimeScaleFactor");
        int o = ptr.ToInt32();
        var TimeScaleFactor = BitConverter.ToSingle(aData, o);
        ptr = Marshal.OffsetOf(typeof(BathymetricDataMessageType), "TimeToFirstSample");
        o = ptr.ToInt32();
        var TimeToFirstSample = BitConverter.ToUInt32(aData, o);
        ptr = Marshal.OffsetOf(typeof(BathymetricDataMessageType), "Channel");
        o = ptr.ToInt32();
        var Channel = aData[o];
        ptr = Marshal.OffsetOf(typeof(BathymetricDataMessageType), "AngleScaleFactor");
        o = ptr.ToInt32();
        var angleScaleFactor = BitConverter.ToSingle(aData, o);
        ptr = Marshal.OffsetOf(typeof(BathymetricDataMessageType), "AmplitudeScaleFactor");
        o = ptr.ToInt32();
        var AmplitudeScaleFactor = BitConverter.ToSingle(aData, o);
        // offset is the running sample cursor. The lambdas below capture the variable itself, so
        // each call reads at the cursor's current position.
        int offset = Marshal.SizeOf(typeof(BathymetricDataMessageType));

        // Time is TimeToFirstSample plus TimeScaleFactor times a 16-bit count. The beam angle is
        // 90 minus AngleScaleFactor times a signed 16-bit value two bytes further on.
        Func<double> getTime = () => TimeToFirstSample + TimeScaleFactor * BitConverter.ToUInt16(aData, offset);
        Func<double> getBeam = () => 90 - angleScaleFactor * BitConverter.ToInt16(aData, offset + 2);
        // Amplitude turns a signed value four bytes in into a linear ratio: raw 200 with scale 10
        // gives 10^(-20/20) = 0.1.
        Func<double> getAmplitude = () => Math.Pow(10, -BitConverter.ToInt16(aData, offset + 4) / AmplitudeScaleFactor / 20);
        Action<double, double, double> addValue = (t, b, a) => this.AddNewValueToChart(t, format, b, a, Channel);
        Action<byte> dumpSyncFlags = (flag) => this.DumpSyncFlags(stbr, flag);
        Action logPower = () => stbr.AppendLine("Power (W) : " + (BitConverter.ToInt16(aData, offset + 2) / angleScaleFactor / 100d).ToString());

        byte flag, amplitudeDb;
        ushort qualFactor;
        byte angleSF;
        switch (format)
        {
          // Format 0 samples take 8 bytes: time, angle, amplitude and a 16-bit quality shown as a
          // percentage of 65536, so 32768 prints 50.
          case 0:
            while (NumOfSamples > 0)
            {
              addValue(getTime(), getBeam(), getAmplitude());
              offset += 6;
              qualFactor = BitConverter.ToUInt16(aData, offset);
              stbr.AppendLine("Quality: " + ((qualFactor / Math.Pow(2, 16)) * 100).ToString());
              offset += 2;
              NumOfSamples--;
              stbr.AppendLine("\r\n");
            }

            break;
          // Format 1 keeps the same 6 bytes but splits the quality word into a flag byte and a
          // quality byte out of 256, so 128 prints 50.
          case 1:
            while (NumOfSamples > 0)
            {
              addValue(getTime(), getBeam(), getAmplitude());
              offset += 6;
              stbr.AppendLine("Flag: " + aData[offset++].ToString());
              stbr.AppendLine("Quality: " + (aData[offset++] / (Math.Pow(2, 8)) * 100).ToString());

              NumOfSamples--;
              stbr.AppendLine("\r\n");
            }

            break;

          case 2:
          case 3:
            while (NumOfSamples > 0)
            {
              var temptime = getTime();
              var tempBeam = getBeam();
              var tempAmp = getAmplitude();
              flag = aData[offset++];

              // Samples whose flag has bit 0x20 set are not charted, though their sync flags and
              // power are still logged.
              if ((flag & 0x20) != 0x20)
              {
                addValue(temptime, tempBeam, tempAmp);
              }

              dumpSyncFlags(flag);
              logPower();

              NumOfSamples--;
              stbr.AppendLine("\r\n");
            }

            break;
          case 4:
          case 5:
            while (NumOfSamples > 0)
            {
              var temptime = getTime();
              var tempBeam = getBeam();
              // Formats 4 and 5 carry amplitude as an attenuation byte in decibels: 20 gives
              // 10^(-1) = 0.1.
              amplitudeDb = aData[offset++];
              var tempAmp = Math.Pow(10, -amplitudeDb / 20.0);
              angleSF = aData[offset++];
              flag = aData[offset++];

              if ((flag & 0x20) != 0x20)
              {
                addValue(temptime, tempBeam, tempAmp);
                // Angle accuracy is in steps of 0.02 degrees, so 50 prints 1 °; it is logged only
                // for charted samples.
                stbr.AppendLine("Angle Accuracy: " + (angleSF * 0.02).ToString() + " °");
              }

              dumpSyncFlags(flag);
              logPower();

              NumOfSamples--;
              stbr.AppendLine("\r\n");
            }

            break;
          // An unknown format writes one error line and charts nothing.
          default:
            stbr.AppendLine("\r\nInvalid Format Version");
            break;
        }
      }
    }

    /// <summary>
    /// Like the other flag dumpers, this reads a 32-bit flags word at the offset of the struct's
    /// flags field, assuming aData starts with that struct. It prints the word in hex and adds one
    /// line per recognized set bit, here bits 0–4. Unrecognized bits appear only in the hex value.
    /// </summary>
    private void DumpBathyAttitudeFlags(byte[] aData, StringBuilder stbr)
    {
      IntPtr ptr = Marshal.OffsetOf(typeof(AttitudeMessageType), "flags");
      int o = ptr.ToInt32();
      uint flags = BitConverter.ToUInt32(aData, o);

      stbr.AppendLine("Valid Flags: 0x" + flags.ToString("X"));

      if ((flags & 1u << 0) == 1u)
      {
        stbr.AppendLine("\tHeading in degrees");
      }

      if ((flags & 1u << 1) == 1u << 1)
      {
        stbr.AppendLine("\tHeave in meters");
      }

      if ((flags & 1u << 2) == 1u << 2)
      {
        stbr.AppendLine("\tPitch in degrees");
      }

      if ((flags & 1u << 3) == 1u << 3)
      {
        stbr.AppendLine("\tRoll in degrees");
      }

      if ((flags & 1u << 4) == 1u << 4)
      {
        stbr.AppendLine("\tYaw in degrees");
      }
    }

    /// <summary>
    /// Lists bits 0–5, from pressure through depth.
    /// </summary>
    private void DumpBathyPressureFlags(byte[] aData, StringBuilder stbr)
    {
      IntPtr ptr = Marshal.OffsetOf(typeof(PressureMessageType), "flags");
      int o = ptr.ToInt32();
      uint flags = BitConverter.ToUInt32(aData, o);

      stbr.AppendLine("Valid Flags: 0x" + flags.ToString("X"));

      if ((flags & 1u) == 1u)
      {
        stbr.AppendLine("\tPressure in PSI");
      }

      if ((flags & 1u << 1) == 1u << 1)
      {
        stbr.AppendLine("\tWater Temperature in degrees C");
      }

      if ((flags & 1u << 2) == 1u << 2)
      {
        stbr.AppendLine("\tSalt in parts per million");
      }

      if ((flags & 1u << 3) == 1u << 3)
      {
        stbr.AppendLine("\tConductivity in micro-Siemens per cm");
      }

      if ((flags & 1u << 4) == 1u << 4)
      {
        stbr.AppendLine("\tSound Velocity in meters per second");
      }

      if ((flags & 1u << 5) == 1u << 5)
      {
        stbr.AppendLine("\tDepth in meters");
      }
    }

    /// <summary>
    /// Lists bits 0–2; higher bits show only in the hex value.
    /// </summary>
    private void DumpBathyAltitudeFlags(byte[] aData, StringBuilder stbr)
    {
      IntPtr ptr = Marshal.OffsetOf(typeof(AltitudeMessageType), "flags");
      int o = ptr.ToInt32();
      uint flags = BitConverter.ToUInt32(aData, o);

      stbr.AppendLine("Valid Flags: 0x" + flags.ToString("X"));

      if ((flags & 1u << 0) == 1u)
      {
        stbr.AppendLine("\tAltitude in meters");
      }

      if ((flags & 1u << 1) == 1u << 1)
      {
        stbr.AppendLine("\tSpeed in knots");
      }

      if ((flags & 1u << 2) == 1u << 2)
      {
        stbr.AppendLine("\tHeading in degrees");
      }
    }

    /// <summary>
    /// Serves the full position-attitude-quality message and any other msgType with a flags field.
    /// The bits for latitude/longitude, height, undulation, north/east error, height error and
    /// orthometric height are reported only for the full type. For that type exactly one
    /// height-reference line is always written, ellipsoidal when bit 11 is clear. Bit 31 marks an
    /// alert.
    /// </summary>
    private void DumpBathyPositionAttitudeAndQualityFlag(byte[] aData, StringBuilder stbr, Type msgType)
    {
      bool isFullPositionAttitudeAndQuality = msgType == typeof(PositionAttitudeAndQualityMessageType);

      IntPtr ptr = Marshal.OffsetOf(msgType, "flags");
      int o = ptr.ToInt32();
      uint flags = BitConverter.ToUInt32(aData, o);

      stbr.AppendLine("Valid Flags: 0x" + flags.ToString("X"));

      if ((flags & 1u << 0) == 1u)
      {
        stbr.AppendLine("\tPitch Degrees, roll Degrees");
      }

      if ((flags & 1u << 1) == 1u << 1)
      {
        stbr.AppendLine("\tHeading Degrees");
      }

      if ((flags & 1u << 2) == 1u << 2 && isFullPositionAttitudeAndQuality)
      {
        stbr.AppendLine("\tLatitude Degrees, Longitude Degrees");
      }

      if ((flags & 1u << 3) == 1u << 3 && isFullPositionAttitudeAndQuality)
      {
        stbr.AppendLine("\tHeight Meters");
      }

      if ((flags & 1u << 4) == 1u << 4 && isFullPositionAttitudeAndQuality)
      {
        stbr.AppendLine("\tUndulation Meters");
      }

      if ((flags & 1u << 5) == 1u << 5)
      {
        stbr.AppendLine("\tHeave Meters");
      }

      if ((flags & 1u << 6) == 1u << 6)
      {
        stbr.AppendLine("\tError Pitch Degrees, Error Roll Degrees");
      }

      if ((flags & 1u << 7) == 1u << 7)
      {
        stbr.AppendLine("\tError Heading Degrees");
      }

      if ((flags & 1u << 8) == 1u << 8 && isFullPositionAttitudeAndQuality)
      {
        stbr.AppendLine("\tError North Meters, Error East Meters");
      }

      if ((flags & 1u << 9) == 1u << 9 && isFullPositionAttitudeAndQuality)
      {
        stbr.AppendLine("\tError Height Meters");
      }

      if ((flags & 1u << 10) == 1u << 10)
      {
        stbr.AppendLine("\tError Heave Meters");
      }

      if (isFullPositionAttitudeAndQuality)
      {
        if ((flags & 1u << 11) == 1u << 11)
        {
          stbr.AppendLine("\tOrthometric Height Meters");
        }
        else
        {
          stbr.AppendLine("\tEllipsoidal Height Meters");
        }
      }

      if ((flags & 1u << 31) == 1u << 31)
      {
        stbr.AppendLine("\tAlert");
      }
    }

    /// <summary>
    /// Unlike the other dumpers, this reads a 16-bit flags field; it lists bits 0–7.
    /// </summary>
    private void DumpBathyPositionFlags(byte[] aData, StringBuilder stbr)
    {
      IntPtr ptr = Marshal.OffsetOf(typeof(PositionMessageType), "flags");
      int o = ptr.ToInt32();
      ushort flags = BitConverter.ToUInt16(aData, o);

      stbr.AppendLine("Valid Flags: 0x" + flags.ToString("X"));

      if ((flags & 1) == 1)
      {
        stbr.AppendLine("\tUTM Zone");
      }

      if ((flags & 1 << 1) == 1 << 1)
      {
        stbr.AppendLine("\tEasting in meters");
      }

      if ((flags & 1 << 2) == 1 << 2)
      {
        stbr.AppendLine("\tNorthing in meters");
      }

      if ((flags & 1 << 3) == 1 << 3)
      {
        stbr.AppendLine("\tLatitude in degrees");
      }

      if ((flags & 1 << 4) == 1 << 4)
      {
        stbr.AppendLine("\tLongitude in degrees");
      }

      if ((flags & 1 << 5) == 1 << 5)
      {
        stbr.AppendLine("\tSpeed in knots");
      }

      if ((flags & 1 << 6) == 1 << 6)
      {
        stbr.AppendLine("\tHeading in degrees");
      }

      if ((flags & 1 << 7) == 1 << 7)
      {
        stbr.AppendLine("\tAntenna Altitude in meters");
      }
    }
    /// <summary>
    /// Reads the flags that follow a DEVData header. It then walks the PitchRollData values as
    /// consecutive 16-bit slots starting right after that header, moving the cursor whether or not
    /// each value's bit is set, so every slot keeps a fixed position.
    /// </summary>
    public void DumpPitchRollValidityFlags(byte[] aData, StringBuilder stbr)
    {
      int offset = Marshal.SizeOf(typeof(DEVData));
      IntPtr ptr = Marshal.OffsetOf(typeof(PitchRollData), "Flags");
      int o = ptr.ToInt32();
      o += offset;

      int flags = BitConverter.ToInt32(aData, o);

      stbr.AppendLine("Valid Flags : 0x" + Convert.ToString(flags, 16));

      if ((flags & 0x0001) == 0x0001)
      {
        double accelX = BitConverter.ToInt16(aData, offset);
        // 0.00091552734375 equals 30/32768, so the signed 16-bit range maps to about ±30
        // gravities: 16384 gives 15.
        accelX *= 0.00091552734375;
        stbr.AppendLine("\tAcceleration in X: " + accelX.ToString() + " Gravities");
      }

      offset += 2;

      if ((flags & 0x0002) == 0x0002)
      {
        double accelY = BitConverter.ToInt16(aData, offset);
        accelY *= 0.00091552734375;
        stbr.AppendLine("\tAcceleration in Y : " + accelY.ToString() + " Gravities");
      }

      offset += 2;

      if ((flags & 0x0004) == 0x0004)
      {
        double accelZ = BitConverter.ToInt16(aData, offset);
        accelZ *= 0.00091552734375;
        stbr.AppendLine("\tAcceleration in Z : " + accelZ.ToString() + " Gravities");
      }

      offset += 2;

      if ((flags & 0x0008) == 0x0008)
      {
        double rateGyroX = BitConverter.ToInt16(aData, offset);
        // 0.02288818359375 equals 750/32768, so the full range is about ±750 degrees per second.
        rateGyroX *= 0.02288818359375;
        stbr.AppendLine("\tRate Gyro in X : " + rateGyroX.ToString() + " degrees / second");
      }

      offset += 2;

      if ((flags & 0x0010) == 0x0010)
      {
        double rateGyroY = BitConverter.ToInt16(aData, offset);
        rateGyroY *= 0.02288818359375;
        stbr.AppendLine("\tRate Gyro in Y : " + rateGyroY.ToString() + " degrees / second");
      }

      offset += 2;

      if ((flags & 0x0020) == 0x0020)
      {
        double rateGyroZ = BitConverter.ToInt16(aData, offset);
        rateGyroZ *= 0.02288818359375;
        stbr.AppendLine("\tRate Gyro in Z : " + rateGyroZ.ToString() + " degrees / second");
      }

      offset += 2;

      if ((flags & 0x0040) == 0x0040)
      {
        double pitch = BitConverter.ToInt16(aData, offset);
        // 0.0054931640625 equals 180/32768, so a raw 16384 gives 90 degrees.
        pitch *= 0.0054931640625;
        stbr.AppendLine("\tPitch : " + pitch.ToString() + " degrees");
      }

      offset += 2;

      if ((flags & 0x0080) == 0x0080)
      {
        double roll = BitConverter.ToInt16(aData, offset);
        roll *= 0.0054931640625;
        stbr.AppendLine("\tRoll : " + roll.ToString() + " degrees");
      }

      offset += 2;

      // Slot order does not follow bit order: the slot after roll belongs to bit 0x0400
      // (temperature in tenths of a degree), then comes 0x0800, then 0x0100 (heave in
      // millimetres), then 0x0200 (heading).
      if ((flags & 0x0400) == 0x0400)
      {
        double temp = BitConverter.ToInt16(aData, offset);
        temp /= 10;
        stbr.AppendLine("\tTemperature : " + temp.ToString() + " degrees C");
      }

      offset += 2;

      if ((flags & 0x0800) == 0x0800)
      {
        ushort devInfo = BitConverter.ToUInt16(aData, offset);
        stbr.AppendLine("\tDevice Information : " + devInfo.ToString());
      }

      offset += 2;

      if ((flags & 0x0100) == 0x0100)
      {
        double heave = BitConverter.ToInt16(aData, offset);
        heave /= 1000;
        stbr.AppendLine("\tHeave : " + heave.ToString() + " meters");
      }

      offset += 2;

      if ((flags & 0x0200) == 0x0200)
      {
        // Heading is unsigned and in hundredths of a degree: 9000 gives 90.
        double heading = BitConverter.ToUInt16(aData, offset);
        heading /= 100;
        stbr.AppendLine("\tHeading : " + heading.ToString() + " degrees");
      }

      // Moving 6 bytes passes the heading slot and 4 more bytes before the yaw slot.
      offset += 6;

      if ((flags & 0x1000) == 0x1000)
      {
        double yaw = BitConverter.ToUInt16(aData, offset);
        yaw /= 100;
        stbr.AppendLine("\tYaw : " + yaw.ToString() + " degrees");
      }

    }
  }
}
