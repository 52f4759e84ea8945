/*
 * TechnicalRequirementObject holds one technical requirement, and its id fields have internal
 * setters; the static class TechnicalRequiremenelreRio builds instances and sets those ids on
 * them.
 */
using System;
using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.TechnicalRequirements
{
	public static class TechnicalRequiremenelreRio
	{
		/// <summary>
		/// number goes to TTNumber; no argument is checked, so a null text, data, path or name
		/// replaces the empty default with null.
		/// </summary>
		public static TechnicalRequirementObject CreateRequirement(Guid id, Guid standardRequirementId, bool isStandardRequirement, string text, int number, byte[] data, string path, string name)
		{
			return new TechnicalRequirementObject()
			{
				Id = id,
				StandardRequirementId = standardRequirementId,
				IsStandardRequirement = isStandardRequirement,
				Text = text,
				TTNumber = number,
				Data = data,
				Path = path,
				Name = name
			};
		}

		/// <summary>
		/// Overwrites Id only; requirementObject must not be null.
		/// </summary>
		public static void SetObjectId(Guid id, TechnicalRequirementObject requirementObject)
		{
			requirementObject.Id = id;
		}

		/// <summary>
		/// Sets Id and IsStandardRequirement together; StandardRequirementId is left as it was.
		/// </summary>
		public static void SetInternalParameters(TechnicalRequirementObject requirementObject, Guid id, bool isStandardRequirement)
		{
			requirementObject.Id = id;
			requirementObject.IsStandardRequirement = isStandardRequirement;
		}
	}

	public class TechnicalRequirementObject
	{
		/// <summary>
		/// Starts as Guid.Empty; the internal setter leaves this assembly as the only writer.
		/// </summary>
		public Guid Id { get; internal set; } = Guid.Empty;

		public bool IsStandardRequirement { get; internal set; }

		public Guid StandardRequirementId { get; internal set; } = Guid.Empty;

		/// <summary>
		/// Strings start empty and Data starts as an empty array, so an object built without
		/// setting them has no null fields.
		/// </summary>
		public string Text { get; set; } = string.Empty;

		public byte[] Data { get; set; } = Array.Empty<byte>();

		public int TTNumber { get; set; }

		public string Path { get; set; } = string.Empty;

		public string Name { get; set; } = string.Empty;
	}
}
