/*
 * Pairs a page ID with its ZeusPageItem array, stored by reference exactly as the constructor
 * receives it.
 */
using System;
using System.Collections.Generic;

namespace ZeusLite.Code
{
    public class ZeusPage
    {
        public String ID { get; set; }
        public ZeusPageItem[] List { get; set; }


        public ZeusPage(String ID, ZeusPageItem[] List)
        {
            this.ID = ID;
            this.List = List;
        }
    }
}
