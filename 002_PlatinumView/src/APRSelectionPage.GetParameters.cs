/*
 * Pairs the mirroring selector's flag with the window format row, parsed from text to an integer.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{    
	public partial class APRSelectionPage : Page
	{
	    public SelectionOptions getParameters()
		{
			return new SelectionOptions(APRMirroringSelector.isLogicalMirror, Int32.Parse(APRWindowFormatSelector.rowID));		
		}
	}
}
