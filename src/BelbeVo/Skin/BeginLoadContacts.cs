/*
 * Event signature in the standard .NET shape, with a sender object and EventArgs.
 */
using System;

namespace BelbeVo.Skin
{
	internal delegate void BeginLoadContacts(object sender, EventArgs e);
}
