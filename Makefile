LIB = stubs/libtestpielibs.so
APP = src/bin/Debug/net10.0/ConsoleScratchpad.dll

.PHONY: build run test

build: $(LIB)
	dotnet build src --nologo -v q

$(LIB): stubs/testpielibs.c
	gcc -shared -fPIC -pthread -Wall -o $@ $<

run: build
	LD_LIBRARY_PATH=$(CURDIR)/stubs dotnet $(APP)

test: build
	dotnet test tests --nologo
