/*
 * Estimates plate-read times in whole seconds and formats durations for display. PlateTime models
 * head travel through each selected well in row-major order, at 0.25 s per row or column step, and
 * adds a per-well read time that depends on the measurement type. WellTime and KinPlateTime add
 * kinetic and injection time for each well. TotalSeconds and Warning combine a plate time with a
 * repeat period.
 */
using System;
using System.Collections;

namespace Modulus
{
  /// <summary>
  /// For estimating plate read time and accessing remaining read time
  /// </summary>
  class ReadTiming
  {
    public int TotalSeconds( int readCount, float period, int plateSeconds )
    {
      // The first read starts at once and each later read waits one period. For example, 3 reads
      // with a 60 s period and a 45 s plate give 120 + 45 = 165.
      return (int)( period * ( readCount - 1 )) + plateSeconds;
    }

    public bool Warning( ref float period, int plateSeconds )
    {
      // A period shorter than 110% of the plate time is raised to that value. For example, with a
      // 100 s plate a 90 s period becomes 110.
      bool warning = period < plateSeconds * 1.1;
      if( warning )
        period = plateSeconds * 1.1f;
      return warning;
    }

    // ensure the instrument can read all wells at the rate specified
    public int PlateTime( Protocol protocol, bool moveOnly )
    {
      // seconds starts with 2.5 s of fixed overhead and collects travel time. actual collects
      // per-well read time, so that moveOnly can leave it out.
      float wellTime, seconds = 2.5f, actual = 0;
      int startRow, startCol;

      switch( protocol.Type )
      {
        case OperationType.Absorbance:

          startCol = 0;
          startRow = 7;

          wellTime = 0.25f;
          seconds += 4.8f;

          if( protocol.ValuesPerWell == 2 )
          {
            short filter1 = Instrument.AbsFilterIndex( protocol.GetWavelength1( InjectorID.Left ));
            short filter2 = Instrument.AbsFilterIndex( protocol.GetWavelength2( InjectorID.Left ));

            // The distance between filter indices wraps as if there were six positions in a ring.
            // Indices 0 and 5 give 5, which becomes 1, so wellTime is 0.25 + 0.42 = 0.67.
            int count = Math.Abs( filter1 - filter2 );
            if( count > 3 )
              count = 6 - count;

            wellTime += 0.42f * count;

            // For dual wavelength this adds the filter-change time once to the plate total, on top
            // of its per-well use.
            seconds += wellTime;
          }
          break;

        case OperationType.Luminescence:

          startCol = 11;
          startRow = 0;

          wellTime = 0.1f + protocol.GetIntegrationTime( InjectorID.Left );
          break;

        case OperationType.Fluorescence:

          startCol = 11;
          startRow = 0;
          wellTime = 1.1f;
          break;

        default: // Time Resolved Flu, etc
          startCol = 11;
          startRow = 0;
          wellTime = 1.1f;
          break;
      }
      // Bits are indexed row × PlateColumns + col. With 12 columns, row 1 column 3 is bit 15.
      BitArray wellMap = protocol.WellMapBits;

      for( int row = 0; row < protocol.PlateRows; row++ )
        for( int col = 0; col < protocol.PlateColumns; col++ )
          if( wellMap[row * protocol.PlateColumns + col] )
          {
            // Travel is the Manhattan distance from the previous well. For example, going from
            // column 11 to column 0 in row 0 costs 11 × 0.25 = 2.75 s.
            seconds += ( Math.Abs( col - startCol ) + Math.Abs( row - startRow )) * 0.25f;
            actual += wellTime;

            startCol = col;
            startRow = row;
          }

      // Adds the return trip from the last well to row 0, column 11, plus another 2.5 s.
      seconds += 2.5f + ( Math.Abs( 11 - startCol ) + Math.Abs( 0 - startRow )) * 0.25f;

      if( moveOnly )
        return (int)( seconds );

      return (int)( seconds + actual );
    }

    public float WellTime( Protocol protocol )
    {
      // Integration time for every kinetic point. Each enabled injector adds 2 s, its volume ×
      // 0.01 and its delay; for example, 50 with no delay adds 2.5 s.
      float seconds = protocol.KineticIntTime * protocol.KineticCount;

      if( protocol.GetInject( InjectorID.Left ))
        seconds += 2.0f + protocol.GetVolume( InjectorID.Left ) * 0.01f + protocol.GetDelay( InjectorID.Left );

      if( protocol.GetInject( InjectorID.Right ))
        seconds += 2.0f + protocol.GetVolume( InjectorID.Right ) * 0.01f + protocol.GetDelay( InjectorID.Right );

      return seconds;
    }

    public int KinPlateTime( Protocol protocol )
    {
      // Multiplies the well count from WellMapTotal(0) by the per-well kinetic time, then adds
      // travel time only. The product is truncated to whole seconds.
      int seconds = (int)( protocol.WellMapTotal( 0 ) * WellTime( protocol )) + this.PlateTime( protocol, true );
      return seconds;
    }

    /// <summary>
    /// Zero gives " &lt;1s", and every other part starts with a space. For example, 3725 gives " 1h
    /// 2m 5s". Hours come from the floor of TotalHours, so 90000 s shows as " 25h".
    /// </summary>
    public string TimeString( int totalSeconds )
    {
      if( totalSeconds == 0 )
        return " <1s";

      TimeSpan ts = new TimeSpan( 0, 0, totalSeconds );

      string hours = BuildShortTime( "h", (int)Math.Floor( ts.TotalHours ));
      string minutes = BuildShortTime( "m", ts.Minutes );

      string seconds = string.Empty;
      if( ts.Seconds != 0 )
        seconds = string.Format( " {0}s", ts.Seconds.ToString() );

      return string.Format( "{0}{1}{2}", hours, minutes, seconds ); 
    }

    private string BuildShortTime( string unit, int value )
    {
      if( value == 0 )
        return string.Empty;

      return string.Format( " {0}{1}", value.ToString(), unit );
    }
  }
}
