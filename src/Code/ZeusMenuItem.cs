/*
 * Holds one menu entry's ID, name and notes as strings, set through the constructor and still
 * writable through the public setters.
 */
using System;

namespace ZeusLite.Code
{
    public class ZeusMenuItem
    {
        public String ID { get; set; }
        public String Name { get; set; }
        public String Notes { get; set; }

        public ZeusMenuItem(String ID, String Name, String Notes)
        {
            this.ID = ID;
            this.Name = Name;
            this.Notes = Notes;
        }        
    }
}
