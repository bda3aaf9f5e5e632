/*
 * Marker attribute, allowed on methods only, carrying no data.
 */
using System;



namespace DORRENO.CALTANOR.Common.Licensing.Annotations

{

	[AttributeUsage(AttributeTargets.Method)]

	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }

}
