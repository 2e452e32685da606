using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using IBSS.Libraries.Common.Validation;
using IBSS.Libraries.Models.Generic.Validation;

using Newtonsoft.Json;

using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config;


/// <summary>
/// Description of contract
/// Note that this is not a ConfigItem
/// Its stored in RepositoryItem
/// </summary>
[Serializable]
public class Contract : RepositoryItem
{

	#region construction



	/// <summary>
	/// New contracts start active.
	/// </summary>
	public Contract()
	{
		IsActive = true;
	}

	#endregion

	#region public properties	

	/// <summary>
	/// Gets or sets the ContractId.
	/// </summary>
	/// <value>
	/// The ContractId.
	/// </value>
	public int? ContractId { get; set; }
	/// <summary>
	/// Gets or sets the Service.
	/// </summary>
	/// <value>
	/// The Service.
	/// </value>
	public Service Service { get; set; }
	/// <summary>
	/// Gets or sets the System.
	/// </summary>
	/// <value>
	/// The System.
	/// </value>
	public System System { get; set; }
	/// <summary>
	/// Gets or sets the Integrations.
	/// </summary>
	/// <value>
	/// The Integrations.
	/// </value>
	public List<Integration> Integrations { get; set; }

	/// <summary>
	/// Gets or sets the Transport Contract.
	/// </summary>
	/// <value>
	/// The Transport Contract.
	/// </value>
	[Required]
	[TransportContractRequired]
	[DisplayName("Transport Contract")]
	public TransportContract TransportContract { get; set; }

	/// <summary>
	/// The monitored resources the contract runs on.
	/// </summary>
	public List<Resource> Resources { get; set; }

	#endregion


	/// <summary>
	///Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="Model.Config.Types.ConfigItemTypes" /></returns>
	public override Model.Config.Types.ConfigItemTypes GetConfigItemType() => Model.Config.Types.ConfigItemTypes.Contract;

}

/// <summary>
/// Must be valid if specified.
/// </summary>
/// <seealso cref="System.ComponentModel.DataAnnotations.ValidationAttribute" />
public class TransportContractRequiredAttribute : ValidationAttribute
{
	/// <summary>
	/// Null fails with the "required" message. Otherwise the nested TransportContract is validated
	/// as a whole entity, and only its first error is reported.
	/// </summary>
	public TransportContractRequiredAttribute()
	{
	}

	/// <summary>
	/// Validates the specified value with respect to the current validation attribute.
	/// </summary>
	/// <param name="value">The value to validate.</param>
	/// <param name="validationContext">The context information about the validation operation.</param>
	/// <returns>
	/// An instance of the <see cref="T:System.ComponentModel.DataAnnotations.ValidationResult" /> class.
	/// </returns>
	protected override ValidationResult IsValid(object value, ValidationContext validationContext)
	{
		// Reported against the member name, so the error attaches to the field, with the same
		// message as the standard required check.
		if (value is null)
			return new ValidationResult("The TransportContract field is required.", new List<string> { validationContext.MemberName });

		// Validate the transport contract.
		EntityValidationResult result = EntityValidator.Validate<TransportContract>((TransportContract)value);

		if (result.HasError)
		{
			var error = result.Errors.First();
			// Member names gain the owning property as a prefix; for example "Name" becomes
			// "TransportContract.Name", so the error attaches to the nested field.
			IEnumerable<string> memberNames = error.MemberNames.Select(mn => $"{validationContext.MemberName}.{mn}");

			return new ValidationResult(error.ErrorMessage, memberNames);
		}

		return ValidationResult.Success;
	}
}
