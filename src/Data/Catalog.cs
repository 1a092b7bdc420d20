/*
 * Defines the product catalog. Each Catalog entry ties an integer product Code to a Model name and
 * a Photo key. GetDefaultValues builds the built-in list of those entries, and CatalogData wraps a
 * list of entries together with a Version string. Entries are plain mutable objects with no
 * validation, so any code, name or key can be set on them. The built-in list is rebuilt on every
 * call, and CatalogData starts with an empty list rather than the defaults.
 */
using System;
using System.Collections.Generic;

namespace Allanor.RecoveryTool.Data
{
    /// <summary>
    /// One row of the catalog. Public setters let any field be changed after construction, so an
    /// entry taken from a list held by someone else can be altered through that reference.
    /// </summary>
    public class Catalog
    {
        /// <summary>
        /// Product code of the model. In the default list, codes run from -1 ("Unknown") through
        /// 170 and each value is used once. Codes 20 and 21 have no entry, so a search for either
        /// finds nothing.
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Model name string. Capitalisation is not uniform in the default list ("RailBox-B/..."
        /// appears beside "Railbox-B/..."), and "RailBox/DDP0 V2" is used by both 158 and 162.
        /// Model therefore does not pick out a single entry, so compare by Code.
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// Key string shared by related models. For example, every RailBox variant uses "RailBox",
        /// and several models use "unknown", the same key as the code -1 entry.
        /// </summary>
        public string Photo { get; set; }

        /// <summary>
        /// Leaves Model and Photo null and Code at 0. Code 0 is also the code of the "Emergency
        /// upgrade" default entry, so an entry built this way and never filled in matches that
        /// code.
        /// </summary>
        public Catalog() { }
        /// <summary>
        /// Takes the name first and the code second, unlike the property order. Swapping code and
        /// name would not compile because their types differ, but swapping model and photo would
        /// compile silently since both are strings.
        /// </summary>
        public Catalog(string model, int productCode, string photo)
        {
            Model = model;
            Code = productCode;
            Photo = photo;
        }

        /// <summary>
        /// Returns a new list on every call, so a caller can add, remove or edit entries without
        /// changing what the next caller gets. A caller that needs one shared copy must keep the
        /// result itself.
        /// </summary>
        public static List<Catalog> GetDefaultValues()
        {
            // Entries are listed mostly in code order, but 121 to 124 come before 117 to 120, so
            // code that needs ordering must sort by Code rather than rely on position. Models with
            // photo "unknown" include msw-aboard (8) and the entries from 15 to 18. To add a
            // model, append an entry with an unused code; nothing here checks for duplicates.
            return new List<Catalog>
                {
                    new Catalog("Unknown",-1,"unknown"),
                    new Catalog("Emergency upgrade",0,"EmergencyUpgrade" ),
                    new Catalog("wlg-link",1,"WLg_LINK"),
                    new Catalog("wlg-aboard-n",2,"WLg_ABOARD"),
                    new Catalog("wlg-link-v2",3,"WLg_LINK"),
                    new Catalog("wlg-aboard-n-v2",4,"WLg_ABOARD"),
                    new Catalog("wlg-Switch",5,"WLg_SWITCH"),
                    new Catalog("wlg-dongle-oem",6,"WLg_DONGLE_OEM"),
                    new Catalog("wlg-dongle",7,"WLg_DONGLE"),
                    new Catalog("msw-aboard",8,"unknown"),
                    new Catalog("wlg-xroad-n",9,"WLg_xROAD_N"),
                    new Catalog("wlg-xroad-s",10,"WLg_xROAD_S"),
                    new Catalog("wlg-ida-n",11,"WLg_IDA_N"),
                    new Catalog("wlg-ida-s",12,"WLg_IDA_S"),
                    new Catalog("wlg-xroad-np",13,"WLg_xROAD_N"),
                    new Catalog("wlg-ida-np",14,"WLg_IDA_N"),
                    new Catalog("wl-xr900-n",15,"unknown"),
                    new Catalog("wl-xr900-np",16,"unknown"),
                    new Catalog("wl-xr900-s",17,"unknown"),
                    new Catalog("m340-wc",18,"unknown"),
                    new Catalog("wlg-aboard-npi-v3",19,"WLg_ABOARD"),
                    new Catalog("wln-aboard",22,"WLn_ABOARD"),
                    new Catalog("wln-aboard-n",23,"WLn_ABOARD"),
                    new Catalog("wln-aboard-24",24,"WLn_ABOARD"),
                    new Catalog("wln-aboard-48",25,"WLn_ABOARD"),
                    new Catalog("wln-aboard-72",26,"WLn_ABOARD"),
                    new Catalog("wln-aboard-110",27,"WLn_ABOARD"),
                    new Catalog("wln-link-oem-rj",28,"WLn_LINK_OEM"),
                    new Catalog("wln-link-oem-ttl",29,"WLn_LINK_OEM"),
                    new Catalog("wln-xroad",30,"WLn_xROAD"),
                    new Catalog("wln-xroad-v2",31,"WLn_xROAD"),
                    new Catalog("wlg-link-v3",32,"WLg_LINK"),
                    new Catalog("wlg-4lan",33,"WLg_4LAN"),
                    new Catalog("air-track-s4",34,"AIRTRACK_S4"),
                    new Catalog("wln-railbox-1",35,"RailBox"),
                    new Catalog("wln-railbox-1p",36,"RailBox"),
                    new Catalog("wln-railbox-2",37,"RailBox"),
                    new Catalog("wln-railbox-2p",38,"RailBox"),
                    new Catalog("wlg-aboard-4n",39,"WLg_ABOARD"),
                    new Catalog("wln-railbox-3",40,"RailBox"),
                    new Catalog("wln-railbox-3p",41,"RailBox"),
                    new Catalog("wln-xroad-m12-4-v2",42,"WLn_xROAD"),
                    new Catalog("wln-xroad-ic1-v2",43,"WLn_xROAD"),
                    new Catalog("wln-link-oem-r-v2",44,"WLn_LINK_OEM"),
                    new Catalog("wln-link-oem-ttl-v2",45,"WLn_LINK_OEM"),
                    new Catalog("wln-railbox-1-ic2",46,"RailBox"),
                    new Catalog("wln-railbox-2-ic2",47,"RailBox"),
                    new Catalog("RailBox/22A0",48,"RailBox"),
                    new Catalog("RailBox/20A0",49,"RailBox"),
                    new Catalog("RailBox/11A0",50,"RailBox"),
                    new Catalog("RailBox/10A0",51,"RailBox"),
                    new Catalog("RailBox/22AY",52,"RailBox"),
                    new Catalog("RailBox/20AY",53,"RailBox"),
                    new Catalog("RailBox/11AY",54,"RailBox"),
                    new Catalog("RailBox/10AY",55,"RailBox"),
                    new Catalog("RailBox/22P0",56,"RailBox"),
                    new Catalog("RailBox/20P0",57,"RailBox"),
                    new Catalog("RailBox/11P0",58,"RailBox"),
                    new Catalog("RailBox/10P0",59,"RailBox"),
                    new Catalog("RailBox/21A0",60,"RailBox"),
                    new Catalog("RailBox/21AY",61,"RailBox"),
                    new Catalog("RailBox/10B0",62,"RailBox"),
                    new Catalog("RailBox/11B0",63,"RailBox"),
                    new Catalog("RailBox/20B0",64,"RailBox"),
                    new Catalog("RailBox/22B0",65,"RailBox"),
                    new Catalog("RailBox/21P0",66,"RailBox"),
                    new Catalog("RailBox/21B0",67,"RailBox"),
                    new Catalog("Railtrack/333A0",68,"RailTrack"),
                    new Catalog("RailBox/11BY",69,"RailBox"),
                    new Catalog("Railtrack/333AY",70,"RailTrack"),
                    new Catalog("Railtrack/333AP",71,"RailTrack"),
                    new Catalog("RailBox-B/22AY", 72,"RailBox"),
                    new Catalog("RailBox-B/22B0", 73,"RailBox"),
                    new Catalog("RailBox-B/22P0", 74,"RailBox"),
                    new Catalog("RailBox/50A0", 75,"RailBox"),
                    new Catalog("RailBox-B/50A0", 76,"RailBox"),
                    new Catalog("RailBox/55A0", 77,"RailBox"),
                    new Catalog("RailBox/55AY", 78,"RailBox"),
                    new Catalog("RailBox-B/22A0", 79,"RailBox"),
                    new Catalog("RailBox-B/11A0", 80,"RailBox"),
                    new Catalog("RailBox-B/21A0", 81,"RailBox"),
                    new Catalog("RailBox-B/20P0", 82,"RailBox"),
                    new Catalog("RailBox-B/20A0", 83,"RailBox"),
                    new Catalog("RailBox-B/20AY", 84,"RailBox"),
                    new Catalog("WLn-xROAD SE1",85,"WLn_xROAD"),
                    new Catalog("RailTrack/222AP",86,"RailTrack"),
                    new Catalog("RailTrack/555AP",87,"RailTrack"),
                    new Catalog("RailBox-B/55A0", 88,"RailBox"),
                    new Catalog("RailBox-B/10A0", 89,"RailBox"),
                    new Catalog("RailBox-B/10P0", 90,"RailBox"),
                    new Catalog("RailBox-B/24A0", 91,"RailBox"),
                    new Catalog("RailBox-B/11P0", 92,"RailBox"),
                    new Catalog("Railbox-B/24P0", 93,"RailBox"),
                    new Catalog("Railbox-B/27A0", 94,"RailBox"),
                    new Catalog("Railbox-B/17A0", 95,"RailBox"),
                    new Catalog("Railbox-B/90A0", 96,"RailBox"),
                    new Catalog("Railbox-B/99A0", 97,"RailBox"),
                    new Catalog("Railbox-B/14A0", 98,"RailBox"),
                    new Catalog("Railbox-B/99AY", 99,"RailBox"),
                    new Catalog("EmbedAir100/R", 100,"EmbedAir100"),
                    new Catalog("EmbedAir100/K", 101,"EmbedAir100"),
                    new Catalog("EmbedAir100/T", 102,"EmbedAir100"),
                    new Catalog("EmbedAir1000/R2", 103,"EmbedAir1000"),
                    new Catalog("EmbedAir1000/T2", 104,"EmbedAir1000"),
                    new Catalog("AirLink", 105,"AirLink"),
                    new Catalog("AirBox/10",106,"AirBox"),
                    new Catalog("AirBox/12",107,"AirBox"),
                    new Catalog("AirBox/14",108,"AirBox"),
                    new Catalog("RailTrack/222A0", 109,"RailTrack"),
                    new Catalog("RuggedAir/100", 110,"RuggedAir100"),
                    new Catalog("RuggedAir/1000", 111,"RuggedAir1000"),
                    new Catalog("AirLink V2", 112,"AirLink"),
                    new Catalog("AirXroad", 113,"AirXroad"),
                    new Catalog("AirBox/10 V2", 114,"AirBox"),
                    new Catalog("AirBox/12 V2", 115,"AirBox"),
                    new Catalog("AirBox/14 V2", 116,"AirBox"),
                    new Catalog("WaveNet-EX SWxA10xx", 121,"WaveNet"),
                    new Catalog("WaveNet-EX SWxA11xx", 122,"WaveNet"),
                    new Catalog("WaveNet-EX SWxA12xx", 123,"WaveNet"),
                    new Catalog("AirBox/17 V2", 124,"AirBox"),
                    new Catalog("RailBox-B/60A0",117,"RailBox"),
                    new Catalog("RailBox-B/61A0",118,"RailBox"),
                    new Catalog("RailBox-B/64A0",119,"RailBox"),
                    new Catalog("RailBox-B/66A0",120,"RailBox"),
                    new Catalog("RailBox-B/66P0",125,"RailBox"),
                    new Catalog("RailBox-B/60P0",126,"RailBox"),
                    new Catalog("EmbedAir1000/R7", 127,"EmbedAirLTE"),
                    new Catalog("AirWan/17",128, "AirWan"),
                    new Catalog("AirWan/07",129, "AirWan"),
                    new Catalog("EmbedAir1000/T7", 130,"EmbedAirLTE"),
                    new Catalog("Railbox-B/66AY",131,"RailBox"),
                    new Catalog("AirXroad/4P", 132,"AirXroad4P"),
                    new Catalog("Railbox-B/07A0",133,"RailBox"),
                    new Catalog("AirBox/12 V3", 134,"AirBox"),
                    new Catalog("EmbedAir1000/T2 V2", 135,"EmbedAir1000"),
                    new Catalog("EmbedAir1000/R2 V2", 136,"EmbedAir1000"),
                    new Catalog("AirWan-M12/17", 137,"AirWan"),
                    new Catalog("WaveNet-EX SWxA10xx V2", 138,"WaveNet"),
                    new Catalog("WaveNet-EX SWxA12xx V2", 139,"WaveNet"),
                    new Catalog("RailBox/11A0 V2", 140,"RailBox"),
                    new Catalog("RailBox/22A0 V2", 141,"RailBox"),
                    new Catalog("RailBox/DDA0 V2", 142,"RailBox"),
                    new Catalog("RailBox/D0A0 V2", 143,"RailBox"),
                    new Catalog("RailBox/DRA0 V2", 144,"RailBox"),
                    new Catalog("RailBox/22AY V2", 145,"RailBox"),
                    new Catalog("RailBox/66P0 V2", 146,"RailBox"),
                    new Catalog("RailBox/66A0 V2", 147,"RailBox"),
                    new Catalog("RailBox/66AY V2", 148,"RailBox"),
                    new Catalog("RailBox/DDAY V2", 149,"RailBox"),
                    new Catalog("RailBox/20A0 V2", 150,"RailBox"),
                    new Catalog("RailBox/1RA0 V2", 151,"RailBox"),
                    new Catalog("RailBox/DUA0 V2", 152,"RailBox"),
                    new Catalog("RailBox/DUAY V2", 153,"RailBox"),
                    new Catalog("RailBox/DUP0 V2", 154,"RailBox"),
                    new Catalog("RailBox/1SA0 V2", 155,"RailBox"),
                    new Catalog("RailBox/DSA0 V2", 156,"RailBox"),
                    new Catalog("RailBox/DVA0 V2", 157,"RailBox"),
                    new Catalog("RailBox/DDP0 V2", 158,"RailBox"),
                    new Catalog("RailBox/OSA0 V2", 159,"RailBox"),
                    new Catalog("RailBox/10A0 V2", 160,"RailBox"),
                    new Catalog("RailBox/22P0 V2", 161,"RailBox"),
                    new Catalog("RailBox/DDP0 V2", 162,"RailBox"),
                    new Catalog("AirBox/12 V4", 163,"AirBox"),
                    new Catalog("AirWan-M12/17 V2", 164,"AirWan"),
                    new Catalog("AirWan/17 V2", 165,"AirWan"),
                    new Catalog("RailBox/EEAY V2", 166,"RailBox"),
                    new Catalog("RailBox/20P0 V2", 167,"RailBox"),
                    new Catalog("RailBox/11P0 V2", 168,"RailBox"),
                    new Catalog("AirWave", 169,"AirWave"),
                    new Catalog("RailBox/DEA0 V2", 170,"RailBox"),
                };
        }
    }

    /// <summary>
    /// Pairs a catalog list with a version string. Nothing links Version to the contents of Items,
    /// so whoever fills one must set the other.
    /// </summary>
    public class CatalogData
    {
        /// <summary>
        /// A public field that starts as an empty list, so Add works at once. It is not filled from
        /// GetDefaultValues, and assigning null to it is allowed.
        /// </summary>
        public List<Catalog> Items = new List<Catalog>();
        /// <summary>
        /// Null until set, because the constructor leaves it unassigned.
        /// </summary>
        public string Version { get; set; }

        public CatalogData()
        { }
    }
}
