using System;

namespace ZeusLite.Code
{
    public class ZeusPickingItem
    {
        public String ID { get; set; }
        public String Code { get; set; }
        public String ArticleCode { get; set; }
        public String ArticleName { get; set; }
        public String Expired { get; set; }
        public String Quantity { get; set; }
        public String LocationCode { get; set; }
        public String UnitCode { get; set; }
        public String Notes { get; set; }
    }
}
