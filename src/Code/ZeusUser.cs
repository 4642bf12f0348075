/*
 * Holds a user's ID and name as strings.
 */
using System;

namespace ZeusLite.Code
{
    public class ZeusUser
    {
        public String ID { get; set; }
        public String Name { get; set; }
    }
}
