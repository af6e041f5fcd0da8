#<ANAL>Card checks</ANAL>
#<EDIT>anal.xml</EDIT>
# Analyser stage: looks at what the payment stage read. With checkExpiry set, the card must have
# an Application Expiration Date (5F24, YYMMDD) that has not passed.
set top [detail 0 "Analyser"]
SetReportData STG "Analyser"
if {$checkExpiry} {
	if {![info exists tagarray(5F24)]} {
		warningreport $msg(noExpiry)
		detail $top $msg(noExpiry) -warning
	} else {
		set expiry [hexstring $tagarray(5F24) 0 0]
		if {[string compare $expiry [clock format [clock seconds] -format %y%m%d]] < 0} {
			failreport "$msg(expired) $expiry"
			SetReportData HTMERR "$msg(expired) $expiry<br>"
			detail $top "$msg(expired) $expiry" -fail
		} else {
			detail $top "Expiry date $expiry" -pass
		}
		log "Expiry date $expiry\n"
	}
}
