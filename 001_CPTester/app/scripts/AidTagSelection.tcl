# Automatic scenario selection from chip data (FormAutoSelectSetup "Chip data, AID/Tag"). Selects
# the first of the AIDs in autoSelectAID (separated by |) the card accepts and gives the value of
# tag autoSelectTag in hex: with autoSelectGetData 1 from GET DATA, else from the records the AFL
# names; with no tag the AID itself. The program matches it against the scenario's list.
proc sw {resp} {
	return [hexstring [brange $resp [expr {[blength $resp] - 2}] end] 0 0]
}

proc selection {} {
	global autoSelectAID autoSelectTag autoSelectGetData tagarray
	reader activate
	foreach aid [split $autoSelectAID |] {
		if {[sw [card Select [makebinary $aid]]] != "9000"} {
			continue
		}
		if {$autoSelectTag == ""} {
			return $aid
		}
		array unset tagarray
		if {$autoSelectGetData} {
			extracttags [card GetData 0x$autoSelectTag] noheader
		} else {
			set resp [card GetProcOptions]
			# format 1 (tag 80): AIP then AFL; format 2 (tag 77): tag 94
			if {[hexstring [brange $resp 0 0] 0 0] == "80"} {
				set afl [hexstring [brange $resp 4 [expr {[blength $resp] - 3}]] 0 0]
			} else {
				extracttags $resp
				set afl [hexstring $tagarray(94) 0 0]
			}
			for {set i 0} {$i < [string length $afl]} {incr i 8} {
				scan [string range $afl $i [expr {$i + 7}]] %2x%2x%2x sfi first last
				for {set rec $first} {$rec <= $last} {incr rec} {
					extracttags [card ReadRecord [expr {$sfi >> 3}] $rec]
				}
			}
		}
		if {[info exists tagarray($autoSelectTag)]} {
			return [string trimright [hexstring $tagarray($autoSelectTag) 0 0] F]
		}
	}
	return ""
}
selection
