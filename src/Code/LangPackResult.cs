/*
 * Carries an error code and text plus menu and page lists; the constructor starts both lists empty
 * so entries can be added at once.
 */
using System;
using System.Collections.Generic;

namespace ZeusLite.Code
{
    public class LangPackResult
    {
        public int ErrorCode { get; set; }
        public String ErrorText { get; set; }
        public List<ZeusMenu> Menu { get; set; }
        public List<ZeusPage> Page { get; set; }


        public LangPackResult()
        {
            this.Menu = new List<ZeusMenu>();
            this.Page = new List<ZeusPage>();
        }
    }
}
