/*
 * Pairs a value of at most 256 characters with a search field, event detail, repository and
 * display field type.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config;

public class ArtifactRenaming
{
	public SearchField SearchField { get; set; }
	public EventDetail EventDetail { get; set; }
	public Repository Repository { get; set; }

	[StringLength(256)]
	public string Value { get; set; }

	public DisplayFieldType DisplayFieldType { get; set; }
}
