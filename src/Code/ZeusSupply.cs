/*
 * Filled by OpenSupplyController from each dsZeusOpenSupply row, with all values as strings.
 */
using System;

namespace ZeusLite.Code
{
    public class ZeusSupply
    {
        public String ID { get; set; }
        public String Code { get; set; }
        public String PartnerName { get; set; }
    }
}
