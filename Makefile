# make test: builds the stand-ins in stubs/, then builds and runs the tests under Xvfb.
# make example: builds the stand-ins and the example, and runs it against the arm stand-in.
MODEM_LINES := $(CURDIR)/stubs/modemlines.so
ARM := $(CURDIR)/stubs/skara-arm
EXAMPLE_PORT := /tmp/skara-arm
# Mono opens the display, closes it and opens it again: the server must not reset in between.
XVFB := xvfb-run -a -s -noreset

.PHONY: test example

$(MODEM_LINES): stubs/modemlines.c
	gcc -shared -fPIC -o $@ $< -ldl

$(ARM): stubs/skara_arm.c
	gcc -o $@ $< -lutil

test: $(MODEM_LINES) $(ARM)
	LD_PRELOAD=$(MODEM_LINES) $(XVFB) dotnet test tests

example: $(MODEM_LINES) $(ARM)
	dotnet build example
	rm -f $(EXAMPLE_PORT)
	$(ARM) $(EXAMPLE_PORT) & trap 'kill $$!' EXIT; \
	while [ ! -e $(EXAMPLE_PORT) ]; do sleep 0.1; done; \
	LD_PRELOAD=$(MODEM_LINES) $(if $(DISPLAY),,$(XVFB)) mono example/bin/Debug/net48/SkaraExample.exe example/skara.xml
