/*
 * Holds an error code, an error text and a list of results; the constructor creates the list empty
 * so items can be added at once.
 */
using System;
using System.Collections.Generic;

namespace ZeusLite.Code
{
    public class WebResult
    {
        public int ErrorCode { get; set; }
        public String ErrorText { get; set; }
        public List<object> Result { get; set; }


        public WebResult()
        {
            this.Result = new List<object>();
        }
    }
}
