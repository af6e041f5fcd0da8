#<TERMINAL>Payment</TERMINAL>
#<EDIT>pay.xml</EDIT>
# Payment terminal stage: selects the application, gets the processing options and reads the
# records the AFL names; the records must hold the PAN (5A), and Track 2 Equivalent Data (57),
# when present, must carry the same PAN. Settings (pay.xml): aid, termType, txnCurrency.

# The status word of a response, in hex
proc sw {resp} {
	return [hexstring [brange $resp [expr {[blength $resp] - 2}] end] 0 0]
}

# Sends a card command, named in the log
proc send {name args} {
	SetCommandNameLog $name
	set resp [card {*}$args]
	# a response with data leaves its command record open in the log
	if {[blength $resp] > 2} {
		AddInterpToLog "" -response
	}
	log "$name - [sw $resp]\n"
	return $resp
}

# Fails the stage: on the certificate, in the report and in the results tree
proc fail {node text} {
	global failed
	set failed 1
	failreport $text
	SetReportData HTMERR "$text<br>"
	detail $node $text -fail
}

# The PAN as the privacy settings show it: privacyMode 0 all of it, 1 the first panMaskBegin
# and last panMaskEnd digits, 2 none
proc maskPan {pan} {
	global privacyMode panMaskBegin panMaskEnd
	set len [string length $pan]
	switch $privacyMode {
		0 {return $pan}
		1 {set begin $panMaskBegin; set end $panMaskEnd}
		default {set begin 0; set end 0}
	}
	if {$begin + $end >= $len} {
		return $pan
	}
	return [string range $pan 0 [expr {$begin - 1}]][string repeat * [expr {$len - $begin - $end}]][string range $pan [expr {$len - $end}] end]
}

set failed 0
array unset tagarray
# The engineering log masks the PAN (5A, and in 57 up to the separator) as the summary does,
# unless the settings mask the summary only
MaskEngLogData
if {$privacyMode != 0 && !$maskSummaryOnly} {
	set begin [expr {$privacyMode == 1 ? $panMaskBegin : 0}]
	set end [expr {$privacyMode == 1 ? $panMaskEnd : 0}]
	MaskEngLogData 5A 1 S$begin E-$end
	MaskEngLogData 57 1 S$begin DD0-$end
}
detail title "Card Test"
set top [detail 0 "Payment $aid"]
SetReportData STG "Payment $aid"
if {[reader status] != "1"} {
	fail $top $msg(noCard)
	return
}
set atr [reader activate]
detail $top "ATR [hexstring $atr 0 0]"
log "Terminal type $termType, currency $txnCurrency $currencyCode($txnCurrency)\n"

set resp [send "Select" Select [makebinary $aid]]
if {[sw $resp] != "9000"} {
	fail $top "$msg(notSelected) $aid - [sw $resp]"
} else {
	SetReportData AID $aid
	detail $top "Application $aid selected" -pass
	set resp [send "Get Processing Options" GetProcOptions]
	if {[sw $resp] != "9000"} {
		fail $top "$msg(noGPO) - [sw $resp]"
	} else {
		# format 1 (tag 80): AIP then AFL; format 2 (tag 77): tags 82 and 94
		if {[hexstring [brange $resp 0 0] 0 0] == "80"} {
			set aip [brange $resp 2 3]
			set afl [brange $resp 4 [expr {[blength $resp] - 3}]]
		} else {
			extracttags $resp
			set aip $tagarray(82)
			set afl $tagarray(94)
		}
		set afl [hexstring $afl 0 0]
		detail $top "AIP [hexstring $aip 0 0] AFL $afl"
		# each AFL entry: SFI, first record, last record, records for authentication
		for {set i 0} {$i < [string length $afl]} {incr i 8} {
			scan [string range $afl $i [expr {$i + 7}]] %2x%2x%2x sfi first last
			set sfi [expr {$sfi >> 3}]
			for {set rec $first} {$rec <= $last} {incr rec} {
				set resp [send "Read Record $sfi/$rec" ReadRecord $sfi $rec]
				if {[sw $resp] != "9000"} {
					fail $top "$msg(noRecord) $sfi/$rec - [sw $resp]"
				} else {
					extracttags $resp
					detail $top "Record $sfi/$rec [hexstring $resp 0 0]"
				}
			}
		}
		if {![info exists tagarray(5A)]} {
			fail $top $msg(noPAN)
		} else {
			set pan [string trimright [hexstring $tagarray(5A) 0 0] F]
			if {[info exists tagarray(57)] && [string first ${pan}D [hexstring $tagarray(57) 0 0]] != 0} {
				fail $top $msg(badTrack2)
			}
			set shown [maskPan $pan]
			SetReportData PAN $shown
			detail $top "PAN $shown"
		}
	}
}
reader deactivate

if {[info exists shown]} {
	set expiry ""
	if {[info exists tagarray(5F24)]} {
		set expiry [string range [hexstring $tagarray(5F24) 0 0] 0 3]
		set expiry "[string range $expiry 2 3]/[string range $expiry 0 1]"
	}
	embossing $shown $expiry "" "" "" [expr {$failed ? "-fail" : "-pass"}]
}
SetReportData LOG "Payment $aid: [expr {$failed ? "failed" : "passed"}]\n"
