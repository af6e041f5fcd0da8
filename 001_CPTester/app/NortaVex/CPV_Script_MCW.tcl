# CPV script library MCW: one block per test, headed by a comment naming its test; a block sets sRes, empty
# when the test passes. @Tag becomes the test's tag, @BytBit its byte and bit.
# Test_ID MCW_001
set sRes [CPV_Present @Tag]
# Test_ID MCW_002
set sRes [CPV_Present @Tag]
# Test_ID MCW_003
set sRes [CPV_Present @Tag]
# Test_ID MCW_004
set sRes [CPV_Present @Tag]
# Test_ID MCW_005
set sRes [CPV_BitSet @Tag @BytBit]
# Test_ID MCW_006
set sRes [CPV_BitSet @Tag @BytBit]
