/*
 * Names a menu and holds its ZeusMenuItem array; the constructor stores the array reference as
 * passed, without copying.
 */
using System;
using System.Collections.Generic;

namespace ZeusLite.Code
{
    public class ZeusMenu
    {
        public String Name { get; set; }
        public ZeusMenuItem[] List { get; set; }


        public ZeusMenu(String Name, ZeusMenuItem[] List)
        {
            this.Name = Name;
            this.List = List;
        }
    }
}
