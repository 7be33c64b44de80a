/*
 * Bit flags for the wizard buttons, combined with |, for example Back | Next.
 */
using System;
using System.Windows.Forms;
using GlacialComponents.Controls;


namespace MainApp
{
    [Flags]
    public enum WizardButton 
	{
		Back    = 0x01,
		Next    = 0x02,
		Finish  = 0x04,
		DisabledFinish = 0x08
	}
}
