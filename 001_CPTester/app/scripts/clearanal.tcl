# Criteria script of a new stage using anal.xml (StageDefinition: "source [scriptpath clearanal.tcl ]").
set checkAIP "C 1"
