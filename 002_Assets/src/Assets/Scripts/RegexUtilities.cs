using System.Text.RegularExpressions;

public static class RegexUtilities {

	public static bool IsValidEmail(string email) {
		return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}
}
