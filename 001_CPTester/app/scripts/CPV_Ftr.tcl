# Sourced last by the generated CPV_Tests.tcl: writes the ICS and the result of each test to CPV_Results
proc CPV_Xml {text} { return [string map {& &amp; < &lt; > &gt; \" &quot;} $text] }
set cpvFile [open "[GetCPVResultsFolder]\\CPV_[clock milliseconds].xml" w]
puts $cpvFile "<CPV_RESULTS>"
if [info exists sXR_CARD_NAME] { puts $cpvFile " <CARD_NAME>[CPV_Xml $sXR_CARD_NAME]</CARD_NAME>" }
if [info exists stageName] { puts $cpvFile " <APPLICATION>[CPV_Xml $stageName]</APPLICATION>" }
puts $cpvFile [GetICSinXML]
foreach result $cpvResults {
	lassign $result id level tag finding
	if {$level ne "pass"} { set finding "[GetCPVTestInfo $id Message]: $finding" }
	puts $cpvFile " <TEST ID=\"$id\" TAG=\"$tag\" RESULT=\"$level\">[CPV_Xml $finding]</TEST>"
}
puts $cpvFile "</CPV_RESULTS>"
close $cpvFile
