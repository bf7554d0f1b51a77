# make        builds the reader stand-in, the program and its tests
# make test   builds everything and runs the tests
# make run    starts the program under Xvfb on the reader stand-in
BIN = src/bin/Debug
TESTBIN = tests/CircleReaderUpdateTool.Tests/bin/Debug
STUB = LD_LIBRARY_PATH=$(CURDIR)/stubs WINSCARD_STUB_READERS=$(CURDIR)/stubs/readers.txt

all: stubs/libwinscard.so
	xbuild /nologo /verbosity:minimal tests/CircleReaderUpdateTool.Tests/CircleReaderUpdateTool.Tests.csproj

stubs/libwinscard.so: stubs/winscard.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lcrypto

# The runner is copied beside the tests, so that the Firmware and Logs folders the program
# keeps beside its exe are made there.
test: all
	cp /usr/lib/nunit/nunit-console.exe $(TESTBIN)/
	cd $(TESTBIN) && LD_LIBRARY_PATH=$(CURDIR)/stubs xvfb-run -a mono nunit-console.exe -nologo CircleReaderUpdateTool.Tests.dll

run: all
	mkdir -p $(BIN)/Firmware
	cp -r stubs/Firmware/. $(BIN)/Firmware/
	$(STUB) xvfb-run -a -s "-ac -screen 0 1024x768x24" mono $(BIN)/CircleReaderUpdateTool.exe

.PHONY: all test run
