# make: builds the pssdk stand-in and the solution; make test: runs the tests; make run: runs the example.
export LD_LIBRARY_PATH := $(CURDIR)/stubs/pssdk$(if $(LD_LIBRARY_PATH),:$(LD_LIBRARY_PATH))

all:
	$(MAKE) -C stubs/pssdk
	dotnet build dorlaTor.sln

test: all
	xvfb-run -a dotnet test tests/dorlaTor.PSSDK.Tests.csproj --no-build

run: all
	mono example/bin/Debug/net48/example.exe

.PHONY: all test run
