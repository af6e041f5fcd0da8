# Criteria script of a new stage using pay.xml (StageDefinition: "source [scriptpath clearpay.tcl ]").
set termType "T 22"
set doCDA "C 1"
set txnType "L 0"
