/*
 * Declares a marker attribute with no members that can be applied to classes, methods, properties,
 * fields, events, interfaces, parameters, delegates and generic parameters.
 */
using System;



namespace DORRENO.CALTANOR.Common.Licensing.Annotations

{

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate | AttributeTargets.GenericParameter)]

	public sealed class CanBeNullAttribute : Attribute { }

}
