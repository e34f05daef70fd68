using System;
using System.Collections.Generic;

namespace TELIDProtocol.TELID.MemMapPRO {
   public class Hfpro_BlockFunctions {
      public const int PassThroughInfoLength = 10;
      public static bool IsLastPassThrough( Byte[] _dataIn ) {
         // Bit 0 of byte 8 flags the last pass-through.
         return ( _dataIn[ 8 ] & 0x01 ) != 0;
      }

      /// <summary>
      /// removes ExecInfo bytes from PassThrough Response
      /// </summary>
      /// <param name="_dataIn">Byte[] whose first bytes of every block of 128 data bytes plus info are removed</param>
      /// <returns></returns>
      internal static Byte[] RemoveFirstBytesBlock( byte[] _dataIn ) {
         var numBlocks = Convert.ToInt16( Math.Ceiling( _dataIn.Length / (double)( 128 + PassThroughInfoLength ) ) );
         var removeBytesIndex = new List<int>();
         // Indices are collected from the last block down and highest first, so removing them in
         // list order never shifts a position still to be removed.
         for ( int i2 = numBlocks - 1; i2 >= 0; i2-- ) {
            for ( int i1 = PassThroughInfoLength - 1; i1 >= 0; i1-- ) {
               // Each block is 138 bytes, 10 info then 128 data; 140 input bytes drop indices 0-9
               // and 138-139.
               int index = ( ( 128 + PassThroughInfoLength ) * i2 ) + i1;
               if ( index < _dataIn.Length )
                  removeBytesIndex.Add( index );
            }
         }


         var dataOut = new List<byte>();
         dataOut.AddRange( _dataIn );
         for ( int i = 0; i < removeBytesIndex.Count; i++ ) // We need to loop through something make sure to remove the last ones first!
         {
            dataOut.RemoveAt( removeBytesIndex[ i ] );
         }
         caltatra.DevTools.Tracer.WriteLine( "TELID BlockNum bytes removed" );

         return dataOut.ToArray();
      }
   }
}
