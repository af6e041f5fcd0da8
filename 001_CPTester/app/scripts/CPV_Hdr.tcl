# Sourced first by the generated CPV_Tests.tcl. The tests read the card's tags (hex) from the imported card
# image (MCtagList) or else from the card test run last (tagarray); each test leaves its finding in sRes.
set cpvResults [list]
if [info exists cpvTags] { unset cpvTags }
if [info exists MCtagList] {
	foreach {tag value} $MCtagList { set cpvTags($tag) $value }
} elseif [array exists tagarray] {
	foreach tag [array names tagarray] { binary scan $tagarray($tag) H* cpvTags($tag) }
}

proc CPV_Present {tag} {
	global cpvTags
	if [info exists cpvTags($tag)] { return "" }
	return "Tag $tag missing"
}

# Bit 1 is the lowest bit of the byte; byte 1 is the first
proc CPV_BitSet {tag byte bit} {
	global cpvTags
	if ![info exists cpvTags($tag)] { return "Tag $tag missing" }
	scan [string range $cpvTags($tag) [expr {$byte * 2 - 2}] [expr {$byte * 2 - 1}]] %x value
	if {($value >> ($bit - 1)) & 1} { return "" }
	return "Tag $tag byte $byte bit $bit not set"
}

# Add-ons comparison of a tag: its value under the mask must equal the value (or not, after "!")
proc PilotCompare {tag value mask warning location sameas statusword ispresent} {
	global cpvTags
	if ![info exists cpvTags($tag)] {
		if {$ispresent eq "NO"} { return "" }
		return "Tag $tag missing"
	}
	if {$ispresent eq "NO"} { return "Tag $tag present" }
	set data [string toupper $cpvTags($tag)]
	if {$mask ne ""} { set data [format %0*llX [string length $mask] [expr {"0x$data" >> (4 * ([string length $data] - [string length $mask])) & "0x$mask"}]] }
	set negate [string match !* $value]
	if {($data eq [string toupper [string trimleft $value !]]) != $negate} { return "" }
	return "Tag $tag value $cpvTags($tag) does not meet $value"
}

proc CPV_Result {id level tag} {
	global sRes cpvResults
	if {$sRes eq ""} { set level pass }
	lappend cpvResults [list $id $level $tag $sRes]
}

proc AddonsResult {id tag res} {
	global cpvResults
	lappend cpvResults [list $id [expr {$res eq "" ? "pass" : "fail"}] $tag $res]
}
