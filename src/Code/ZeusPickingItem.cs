/*
 * Adds its own ID to everything ZeusPackage carries.
 */
using System;

namespace ZeusLite.Code
{
    public class ZeusPickingItem : ZeusPackage
    {
        public String ID { get; set; }
    }
}
