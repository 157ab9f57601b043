/*
 * Plain label record: product, brand and WxxProduct numbers plus a description.
 */
using System;


namespace Cynotor.Vccb.Labels
{
    public class LabelItem
    {
        public UInt32 Product { get; set; }
        public UInt32 Brand { get; set; }
        public UInt32 WxxProduct { get; set; }
        public String Description { get; set; }
    }
}
