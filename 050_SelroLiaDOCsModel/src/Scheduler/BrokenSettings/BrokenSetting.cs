/*
 * Pairs a calendar setting description with its error message; both are fixed at construction and
 * exposed read-only.
 */
using System;
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.BrokenSettings;

public class BrokenSetting
{
	private readonly CalendarSettingDescription _description;
	private readonly String _errorMessage;

	public BrokenSetting(CalendarSettingDescription description, String errorMessage)
	{
		_description = description;
		_errorMessage = errorMessage;
	}

	public CalendarSettingDescription Description => _description;
	public String ErrorMessage => _errorMessage;
}
