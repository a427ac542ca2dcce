/*
 * Holds a fixed base64 image string for an open-link icon, which the constructor assigns to every
 * new instance.
 */
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class OpenLinkIcon
	{
		public string Base64ImageData { get; set; }
		
		public OpenLinkIcon()
		{
			Base64ImageData = "iVBORw0KGgoAAAANSUhEUgAAAAoAAAAKCAYAAACNMs+9AAAAQElEQVR42qXKwQkAIAxDUUdxtO6/RBQkQZvSi8I/pL4BoGw/XPkh4XigPmsUgh0626AjRsgxHTkUThsG2T/sIlzdTsp52kSS1wAAAABJRU5ErkJggg==";
		}
	}
}
