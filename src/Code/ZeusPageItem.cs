/*
 * Holds one page item as an ID and its text, both set by the constructor.
 */
using System;

namespace ZeusLite.Code
{
    public class ZeusPageItem
    {
        public String ID { get; set; }
        public String Text { get; set; }


        public ZeusPageItem(String ID, String Text)
        {
            this.ID = ID;
            this.Text = Text;
        }        
    }
}
