/*
 * Builds and parses the 20-byte outer header of a datagram: an 8-byte destination block, an 8-byte
 * source block, a big-endian sequence number and a big-endian type. Callers fill the blocks with
 * setDestinationAddress and setSourceAddress, set the sequence and type, then call GetBytes.
 * SetBytes goes the other way and decodes each block by its encoding number into the string
 * properties. In a block, byte 1 holds an AdrEncoding value and bytes 2-7 hold six raw bytes, a
 * MAC, or an IPv4 address followed by a big-endian port. Destination byte 0 is the broadcast flag,
 * while the source block spends bytes 0-1 on a big-endian encoding number.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;

namespace Allanor.RecoveryTool.Data.Udap
{
    public class UdapDatagram
    {

      //constantes
      public const UInt16 UDAP_DEFAULT_PORT = 0x4578;
      public const UInt16 UDAP_TYPE_HOMEPLUG = 0x887B;
      /// <summary>
      /// GetBytes writes the type as two big-endian bytes, so this value becomes C0 01.
      /// </summary>
      public const UInt16 UDAP_TYPE_UCP = 0xC001;

    //fields

        private UdapStruct Buffer;

      //Properties  
      public bool BroadcastFlag { get; set; } 

      public string AdresseSource { get; set; } 

      public string AdresseDestination { get; set; } 

      public string MACAdresseDestination { get; set; } 

      public string MACAdresseSource { get; set; } 

      /// <summary>
      /// Set only by SetBytes, to the decoded encoding number of each block.
      /// </summary>
      public int TypeSource { get; set; } 

      public  int TypeDestination { get; set; } 

    //methodes
        public UdapDatagram()
        {
            


            BroadcastFlag = false;
            AdresseSource = "";
            AdresseDestination = "";
            MACAdresseDestination = "";
            MACAdresseSource = "";
			// Allocating both blocks here lets the setters and GetBytes work before any SetBytes
			// call.
			Buffer.DestinationAdresse = new Byte[8];
            Buffer.SourceAdresse = new Byte[8];
        }
        
        /// <summary>
        /// Needs at least 20 bytes: on a shorter buffer Array.Copy or ReadUInt16BigEndian throws.
        /// Bytes beyond 20 are ignored.
        /// </summary>
        public void SetBytes (Byte[] Buf)
        {
            int Longueur = 0;
            byte[] Tempo = new byte[2];

            Buffer.DestinationAdresse = new Byte[8];
            Buffer.SourceAdresse = new Byte[8];
				
				

            System.Array.Copy(Buf, 0, Buffer.DestinationAdresse, 0, Buffer.DestinationAdresse.Count());
            Longueur = Buffer.DestinationAdresse.Count();
            System.Array.Copy(Buf, Longueur, Buffer.SourceAdresse, 0, Buffer.SourceAdresse.Count());
            Longueur += Buffer.SourceAdresse.Count();
            // Both fields are big-endian on the wire, as GetBytes writes them.
            Buffer.SequenceNumber = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(Buf.AsSpan(Longueur));
            Longueur += 2;
            Buffer.Type = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(Buf.AsSpan(Longueur));
				
            //Get destination type: byte 0 is the broadcast flag and byte 1 the encoding, as
            //setDestinationAddress writes them

            BroadcastFlag = Buffer.DestinationAdresse[0] != 0x00;
            // Only byte 1 gives the destination type, because byte 0 is the broadcast flag; for
            // example 01 02 means broadcast and UDP.
            Tempo[0] = 0;
            Tempo[1] = Buffer.DestinationAdresse[1];

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(Tempo);
            }
            TypeDestination = BitConverter.ToUInt16(Tempo, 0);

            // An address property is only written for a matching encoding, so for RAW or unknown
            // numbers the earlier strings stay in place.
            switch (TypeDestination)
            {
                case (int)AdrEncoding.UDP:
                    AdresseDestination = getDestinationAddress();
                    break;

                case (int)AdrEncoding.Ethernet:
                    MACAdresseDestination = getDestinationMacAddress();
                    break;

                case (int)AdrEncoding.RAW:
                    break;
            }

            //get source Type

            Tempo[0] = Buffer.SourceAdresse[0];
            // Both source bytes are read as one big-endian number; for example 00 01 gives 1,
            // Ethernet.
            Tempo[1] = Buffer.SourceAdresse[1];

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(Tempo);
            }

            TypeSource = BitConverter.ToUInt16(Tempo, 0);
				
            switch (TypeSource)
            {
                case (int)AdrEncoding.UDP:
                    AdresseSource = getSourceAddress();
                    break;

                case (int)AdrEncoding.Ethernet:
                    MACAdresseSource = getSourceMacAddress();
                    break;

                case (int)AdrEncoding.RAW:
                    break;
            }
            
        }

        /// <summary>
        /// Reads block bytes 2-5 as dotted IPv4; the port in bytes 6-7 is not read here.
        /// </summary>
        public string getDestinationAddress()
        {
            byte[] Adresse = new byte[4];

            Adresse[0] = Buffer.DestinationAdresse[2];
            Adresse[1] = Buffer.DestinationAdresse[3];
            Adresse[2] = Buffer.DestinationAdresse[4];
            Adresse[3] =Buffer.DestinationAdresse[5];

            System.Net.IPAddress IpAdresse =new IPAddress(Adresse);
            return IpAdresse.ToString();

        }

        public string getSourceAddress()
        {
            Byte[] Adresse = new byte[4];
            //		  
            Adresse[0] = Buffer.SourceAdresse[2];
            Adresse[1] = Buffer.SourceAdresse[3];
            Adresse[2] = Buffer.SourceAdresse[4];
            Adresse[3] = Buffer.SourceAdresse[5];

            System.Net.IPAddress IpAdresse = new IPAddress(Adresse);
            return IpAdresse.ToString();
        }
		
		
		/// <summary>
		/// Block bytes 2-7 as uppercase hex pairs joined by colons.
		/// </summary>
		public string getSourceMacAddress()
		{
			
            StringBuilder MacBuffer = new StringBuilder();
            string Tempo;
            for (int i = 2; i <= 7; i++)
            {
                Tempo = Buffer.SourceAdresse[i].ToString("X02");
                MacBuffer.Append(Tempo);

                if(i!=7)
                    MacBuffer.Append(":");
            }

            return MacBuffer.ToString();	
		}
		
		
		public string getDestinationMacAddress()
        {
            StringBuilder MacBuffer =new StringBuilder();
            string Tempo;

            for (int i = 2; i <= 7; i++)
            {
                Tempo = Buffer.DestinationAdresse[i].ToString("X02");
                MacBuffer.Append(Tempo);
                if(i!=7)
                    MacBuffer.Append(":");

            }
            return MacBuffer.ToString();
		}
		
		
		/// <summary>
		/// Copies the first eight bytes unchanged, so the array must hold at least eight.
		/// </summary>
		public void setDestinationAddress(byte[] Addresse)
        {
            for (int i = 0; i <= 7; i++)
            {
				Buffer.DestinationAdresse[i] = Addresse[i];
			}
		}
		
		/// <summary>
		/// These numbers are what byte 1 of each block carries and what SetBytes switches on.
		/// </summary>
		public enum AdrEncoding : int
        {
            RAW=0,
			Ethernet =1,
			UDP= 2
			
		}
		
		
		/// <summary>
		/// For example, UDP with port 0x1234 and broadcast set writes 01 02, then the four address
		/// bytes, then 12 34.
		/// </summary>
		public void setDestinationAddress(AdrEncoding TypeAddr, string Adresse, UInt16 Port, bool Broadcast)
        {
            int i = 0;
			BroadcastFlag = Broadcast;
			Int64 Mac;
			byte[] Val;
			string[] AddressParts;

			if (BroadcastFlag)
            {
				Buffer.DestinationAdresse[i] = 0x01;
            }
			else
            {
				Buffer.DestinationAdresse[i] = 0x0;
            }
				
			i = i + 1;
			Buffer.DestinationAdresse[i] = Convert.ToByte(TypeAddr);
			i = i + 1;
		
			switch (TypeAddr)
            {
				case AdrEncoding.RAW:
					Val = new byte[6];
					// Dotted decimal of up to six parts; missing trailing bytes stay zero, and an
					// empty string gives six zeros.
					if (Adresse != "")
                    {
						AddressParts = Adresse.Split(Convert.ToChar("."));
						for (int j = 0; j <= AddressParts.Count() - 1; j++)
                        {
							Val[j] = Convert.ToByte(AddressParts[j]);
                        }
					}
				
					for (int j = 0; j <= 5; j++)
                    {
						Buffer.DestinationAdresse[i + j] = Val[j];
                    }
					
					break;
				case AdrEncoding.Ethernet:
					Val = new byte[8];
					string Tempo = "";
					// After the separators are stripped, twelve hex digits fill the low 48 bits of
					// an Int64. Once reversed to big-endian, Val[0..1] are zero and Val[2..7]
					// carry the MAC; an empty string leaves all zeros.
					Tempo = Adresse.Replace(":", "");
					Tempo = Tempo.Replace("-", "");
					Tempo = Tempo.Replace(" ", "");
					
					if (Tempo != "")
                    {
						Mac = Int64.Parse(Tempo, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture.NumberFormat);
						Val = BitConverter.GetBytes(Mac);
						if (BitConverter.IsLittleEndian)
                        {
							Array.Reverse(Val);
                        }
					}

					for (int j = 0; j <= 5; j++)
                    {
						Buffer.DestinationAdresse[i+j] = Val[j + 2];
                    }
				
					break;
				case AdrEncoding.UDP:
					Val = new byte[4];
            
					if (Adresse != "")
                    {
						AddressParts = Adresse.Split(Convert.ToChar("."));
						for (int j = 0; j <= AddressParts.Count() - 1; j++)
                        {
							Val[j] = Convert.ToByte(AddressParts[j]);
                        }
					}

				    // i advances during this loop, so the port lands at bytes 6 and 7.
				    for (int j = 0; j <= 3; j++)
                    {
						Buffer.DestinationAdresse[i] = Val[j];
						i++;
					}
					
				    Val = BitConverter.GetBytes(Port);
				
					if (BitConverter.IsLittleEndian)
                    {
						Array.Reverse(Val);
                    }
				
					for (int j = 0; j <= Val.Count() - 1; j++)
                    {
						Buffer.DestinationAdresse[i + j] = Val[j];
                    }
					
					break;
			}
		}
		
		
		/// <summary>
		/// Copies the first eight bytes unchanged, so the array must hold at least eight.
		/// </summary>
		public void setSourceAddress(byte[] Addresse)
        {
            for (int i = 0; i <= 7; i++)
            {
				Buffer.SourceAdresse[i] = Addresse[i];
			}
		}
		
		/// <summary>
		/// Bytes 0-1 hold the encoding as a big-endian number, for example 00 01 for Ethernet.
		/// Ethernet text must be colon-separated hex here, unlike the destination form.
		/// </summary>
		public void setSourceAddress(AdrEncoding TypeAddr, string Adresse, UInt16 Port)
        {
            int  i = 0;
			byte[] Data;
			string[] AddressParts;
			UInt16 Tempo = (ushort)TypeAddr;
            Data = BitConverter.GetBytes(Tempo);
			
			if (BitConverter.IsLittleEndian)
            {
				Array.Reverse(Data);
            }
				
			for (int j = 0; j <= Data.Count() - 1; j++)
            {
				Buffer.SourceAdresse[i+j] = Data[j] ;
            }
				
			i = i + Data.Count();
			
			switch (TypeAddr)
            {
				case AdrEncoding.RAW:
					
					AddressParts = Adresse.Split(Convert.ToChar("."));
					Data = new byte[6];
					
					for (int j = 0; j <= AddressParts.Count() - 1; j++)
                    {
						Data[j] = Convert.ToByte(AddressParts[j]);
                    }

					for (int j = 0; j <= 5; j++)
                    {
						Buffer.SourceAdresse[i + j] = Data[j];
                    }
					
					break;
				case AdrEncoding.Ethernet:
					AddressParts = Adresse.Split(Convert.ToChar(":"));
					Data = new byte[6];
					for (int j = 0; j <= AddressParts.Count() - 1; j++)
                    {
						Data[j] = Convert.ToByte(AddressParts[j], 16);
                    }

					for (int j = 0; j <= 5; j++)
                    {
						Buffer.SourceAdresse[i + j] = Data[j];
                    }
					break;
				case AdrEncoding.UDP:
					AddressParts = Adresse.Split(Convert.ToChar("."));
					Data = new byte[4];	

					for (int j = 0; j <= AddressParts.Count()-1; j++)
                    {
						Data[j] = Convert.ToByte(AddressParts[j]);
                    }

					for (int j = 0; j <= 3; j++)
                    {
						Buffer.SourceAdresse[i + j] = Data[j];
                    }
					
					i = i + 4;
					
					Data = BitConverter.GetBytes(Port);
					if (BitConverter.IsLittleEndian)
                    {
						Array.Reverse(Data);
                    }

					for (int j = 0; j <= Data.Count() - 1; j++)
                    {
						Buffer.SourceAdresse[i + j]= Data[j];
                    }
					break;
			}
		}
		
		public void setSequenceNumber(UInt16 Sequence)
        {
            Buffer.SequenceNumber = Sequence;
        }
		
		public void setType(UInt16 Type)
        {
			Buffer.Type = Type;
        }
		
		/// <summary>
		/// Output is always 8 + 8 + 4 = 20 bytes: destination, source, sequence big-endian, then
		/// type big-endian.
		/// </summary>
		public byte[] GetBytes()
        {
            byte[] Buf, Data;
            int i;
            int Tempo = 0;
            i = Buffer.DestinationAdresse.Count() + Buffer.SourceAdresse.Count() + 4;
            Buf = new byte[i];
				
	        for (int j = 0; j <= Buffer.DestinationAdresse.Count() - 1; j++)
            {
				Buf[Tempo] = Buffer.DestinationAdresse[j];
                Tempo++;
            }
				
			for (int j = 0; j <= Buffer.SourceAdresse.Count() - 1; j++)
            {
				Buf[Tempo] = Buffer.SourceAdresse[j];
                Tempo++;
            }
            Data = BitConverter.GetBytes(Buffer.SequenceNumber);
			
			if (BitConverter.IsLittleEndian)
            {
				Array.Reverse(Data);
            }
				
			for (int j = 0; j <= Data.Count() - 1; j++)
            {
				Buf[Tempo] = Data[j];
                Tempo++;
            }
				
			Data = BitConverter.GetBytes(Buffer.Type);
			if (BitConverter.IsLittleEndian)
            {
				Array.Reverse(Data);
            }

			for (int j = 0; j <= Data.Count() - 1; j++)
            {
				Buf[Tempo] = Data[j];
                Tempo++;
            }
				
			return Buf;
        }

        private struct UdapStruct
        {
            public Byte[] DestinationAdresse;
            public Byte[] SourceAdresse;
            public UInt16 SequenceNumber;
            public UInt16 Type;
        }

    }
}
