/*
 * Carries one picking order's ID, code and partner name, with its items in a list that the
 * constructor creates empty so callers can add to it directly.
 */
using System;
using System.Collections.Generic;

namespace ZeusLite.Code
{
    public class ZeusPicking
    {
        public String ID { get; set; }
        public String Code { get; set; }
        public String PartnerName { get; set; }
        public List<ZeusPickingItem> Items { get; set; }


        public ZeusPicking()
        {
            this.Items = new List<ZeusPickingItem>();
        }
    }
}
