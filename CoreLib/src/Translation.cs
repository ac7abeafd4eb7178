/*
 * Holds strings keyed by Int32. The constructor starts Keys as an empty dictionary.
 */
using System;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace CoreLib
{
	public class Translation
    {
        public Dictionary<Int32, String> Keys;

        public Translation()
        {
            // Instantiate
            Keys = new Dictionary<Int32, string>();
        }
    }
}
