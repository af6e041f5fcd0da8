# Converts a version 2 profile (Profilev2Import.ProfileConverter). The profile's own lines have set
# its values as Tcl variables; profileType names its script (<profileType>.tcl) and profileDest
# holds the files to write: {scenario .xrm} {terminal stage .xrt} {analyser stage .xra}.
# The terminal stage keeps every variable of the script's editor layout that the profile set.
set v2Script $profileType.tcl
set v2File [open [scriptpath $v2Script]]
gets $v2File
set v2Layout [string map {#<EDIT> "" </EDIT> ""} [gets $v2File]]
close $v2File
set v2File [open [scriptpath $v2Layout]]
set v2Xml [read $v2File]
close $v2File
set v2Tcl ""
foreach {v2All v2Var} [regexp -all -inline {<tclVar>([^<]*)</tclVar>} $v2Xml] {
    if {[info exists $v2Var]} { append v2Tcl "set $v2Var [list [set $v2Var]]\n" }
}
set v2File [open [lindex $profileDest 1] w]
puts $v2File "<?xml version=\"1.0\" ?>\n<cpt_test_stage>\n<type>G</type>\n<reader alternate=\"3\">0</reader>"
puts $v2File "<script>$v2Script</script>\n<editor>$v2Layout</editor>\n<tcl>[string map {& &amp; < &lt; > &gt;} $v2Tcl]</tcl>\n</cpt_test_stage>"
close $v2File
set v2File [open [lindex $profileDest 0] w]
puts $v2File "<?xml version=\"1.0\" ?>\n<cpt_profile>\n<mode>0</mode>"
puts $v2File "<stage><!\[CDATA\[V2 Imports\\[file tail [string map {\\ /} [lindex $profileDest 1]]]\]\]></stage>\n<notes></notes>\n</cpt_profile>"
close $v2File
