# Sourced by every new interpreter: the texts the scripts report, in the program's language.
# GetCPTLanguage names the language file in use (entext.txt); English is the only one held here.
set cptLanguage [GetCPTLanguage]
array set msg {
	noCard		"No card in the reader"
	notSelected	"Application not selected"
	noGPO		"Get Processing Options refused"
	noRecord	"Record not read"
	noPAN		"No PAN (5A) in the records"
	badTrack2	"Track 2 Equivalent Data (57) does not hold the PAN"
	noExpiry	"No Application Expiration Date (5F24)"
	expired		"Card expired"
}
